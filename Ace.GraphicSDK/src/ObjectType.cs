/*
 * Kinds of graphic object by number; Group and Object share 3.
 */
using System;
using NormeVex;

namespace Ace.GraphicSDK
{
    public enum ObjectType { Text = 1, Quad = 2, Group = 3, Object = 3, Embedded = 4, Unknown = 5}
}
