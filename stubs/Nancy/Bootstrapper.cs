// Stand-in for the Nancy web framework: the bootstrapper and its conventions.
using System;
using System.Collections.Generic;

namespace Nancy
{
    /// <summary>
    /// Set up once for a host: its conventions; and for every request: ConfigureRequestContainer.
    /// </summary>
    public class DefaultNancyBootstrapper
    {
        internal Conventions.NancyConventions Conventions { get; private set; }

        internal void Initialise()
        {
            Conventions = new Conventions.NancyConventions();
            ConfigureConventions(Conventions);
        }

        internal void ConfigureRequest(NancyContext context)
        {
            ConfigureRequestContainer(new TinyIoc.TinyIoCContainer(), context);
        }

        protected virtual void ConfigureRequestContainer(TinyIoc.TinyIoCContainer container, NancyContext context)
        {
        }

        protected virtual void ConfigureConventions(Conventions.NancyConventions nancyConventions)
        {
        }
    }
}

namespace Nancy.Conventions
{
    public class NancyConventions
    {
        /// <summary>
        /// Tried in order before the routes; a null answer means the next one is tried.
        /// </summary>
        public IList<Func<NancyContext, string, Response>> StaticContentsConventions { get; } = new List<Func<NancyContext, string, Response>>();
    }
}

namespace Nancy.TinyIoc
{
    public class TinyIoCContainer
    {
    }
}

namespace Nancy.Bootstrapper
{
    internal static class Namespace
    {
    }
}

namespace Nancy.Session
{
    internal static class Namespace
    {
    }
}

namespace Nancy.ModelBinding
{
    internal static class Namespace
    {
    }
}

namespace Nancy.Extensions
{
    internal static class Namespace
    {
    }
}
