/*
 * Checks that Clone on a Clonable object makes a deep copy. The clone gets its own Part objects in
 * both the list and the dictionary, with their field values copied, and a null string field stays
 * null.
 */
using System.Collections.Generic;
using Structures;
using Xunit;

namespace Tests
{
    public class Part : Clonable
    {
        public string Name;
    }

    public class Whole : Clonable
    {
        public string Title;
        public List<Part> Parts = new List<Part>();
        public Dictionary<string, Part> Named = new Dictionary<string, Part>();
    }

    public class CloneTests
    {
        [Fact]
        public void ACloneHasItsOwnListsAndDictionariesAndKeepsNullFields()
        {
            Part listed = new Part { Name = "listed" };
            Part named = new Part { Name = "named" };
            Whole whole = new Whole();
            whole.Parts.Add(listed);
            whole.Named.Add("key", named);

            Whole clone = (Whole)whole.Clone();

            Assert.Null(clone.Title);
            // The source must still hold its original parts, so cloning may not move or replace
            // them.
            Assert.Same(listed, whole.Parts[0]);
            Assert.Same(named, whole.Named["key"]);
            Assert.NotSame(listed, clone.Parts[0]);
            Assert.Equal("listed", clone.Parts[0].Name);
            Assert.NotSame(named, clone.Named["key"]);
            Assert.Equal("named", clone.Named["key"].Name);
        }
    }
}
