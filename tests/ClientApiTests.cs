/*
 * Unit tests that need no server: they check that TagData turns a DateTime into text and back, and
 * how ContentManager.FindContent resolves paths over dynamic content records, including list
 * indexes, nested groups and negation.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Chameleon.API;
using SuperTicker.ClientAPI;
using Xunit;

namespace SuperTicker.Tests
{
    public class ClientApiTests
    {
        [Fact]
        public void TagDataKeepsItsDateTime()
        {
            var when = new DateTime(2026, 12, 13, 18, 30, 5);
            var tag = new TagData(when);
            Assert.Equal(TagType.DateTime, tag.Type);
            // The value text has no fractional seconds and no time zone, and GetValue parses it
            // back into an equal DateTime.
            Assert.Equal("2026-12-13T18:30:05", tag.Value);
            Assert.Equal(when, tag.GetValue());
            // A numeric tag gives its text form back from GetValue, not a double.
            Assert.Equal("1.5", new TagData(1.5).GetValue());
        }

        /// <summary>
        /// Builds a dynamic record with an id and a data expando, the shape FindContent reads.
        /// </summary>
        static dynamic Record(long id, IDictionary<string, object> data)
        {
            dynamic record = new ExpandoObject();
            record.id = id;
            var expando = new ExpandoObject() as IDictionary<string, object>;
            foreach (var pair in data) expando.Add(pair);
            record.data = expando;
            return record;
        }

        [Fact]
        public void FindContentReadsGroupsListsAndNegation()
        {
            var people = new Dictionary<string, object> { ["name"] = new List<object> { "Ann", "Bob" } };
            var crew = new List<object> { new Dictionary<string, object> { ["name"] = "Cy" }, new Dictionary<string, object> { ["name"] = "Di" } };
            var content = new List<dynamic>
            {
                Record(1, new Dictionary<string, object> { ["headline"] = "First", ["people"] = people, ["crew"] = crew, ["live"] = false }),
                Record(1, new Dictionary<string, object> { ["headline"] = "Second" }),
                Record(2, new Dictionary<string, object> { ["headline"] = "Other group" }),
            };

            Assert.Equal("First", ContentManager.FindContent(content, "^headline"));
            // An index on a top-level name counts records in the group, so [1] is the second
            // record and [2] is null because the third record has another id.
            Assert.Equal("Second", ContentManager.FindContent(content, "^headline[1]"));
            Assert.Null(ContentManager.FindContent(content, "^headline[2]"));
            // Here the index picks an element of the list found at people.name, giving "Bob".
            Assert.Equal("Bob", ContentManager.FindContent(content, "^people.name[1]"));
            // An index before a dot picks an element of a list of dictionaries, after which name
            // is read from it.
            Assert.Equal("Di", ContentManager.FindContent(content, "^crew[1].name"));
            // '!' negates the value, so false gives true, and a missing name also gives true.
            Assert.True(ContentManager.FindContent(content, "^!live"));
            Assert.True(ContentManager.FindContent(content, "^!missing"));
            Assert.Null(ContentManager.FindContent(new List<dynamic>(), "^headline"));
        }
    }
}
