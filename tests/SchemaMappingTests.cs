/*
 * Checks SchemaMapping in memory: items are added from a name, index and type or from a
 * DataColumn, looked up by source name, source index or target column, and read from a row of
 * source values by their source index. The test expects Find methods to return null when nothing
 * matches, Get methods to throw, and name lookups to be case-sensitive.
 */
using System;
using System.Data;
using System.Linq;
using TELLENOR;
using Xunit;

namespace TELLENOR.Tests
{
    public class SchemaMappingTests
    {
        [Fact]
        public void MappingFindsItemsAndReadsTheirSourceColumn()
        {
            var mapping = new SchemaMapping();
            // Source index 2 takes the third cell of the row below, "Lee"; the middle cell is
            // mapped by no item.
            mapping.Add("Last", 2, "[LastName]", typeof(string), true, false, false);
            var id = new DataColumn("[ID]", typeof(int)) { AutoIncrement = true, AllowDBNull = false };
            // Built from a DataColumn, so the item's target name, auto-increment and not-null
            // flags are expected to come from that column.
            SchemaMappingItem first = mapping.Add("First", 0, id, true);
            first.FieldWidth = 10;
            object[] row = { "Ann", "ignored", "Lee" };

            Assert.Equal("Lee", mapping.FindMappingBySourceColumn("Last").GetValueFromSourceRow(row));
            Assert.Equal("Ann", mapping.GetMappingByTargetColumn("[ID]").GetValueFromSourceRow(row));
            Assert.Same(first, mapping.GetMappingBySourceIndex(0));
            Assert.True(first.IsPK && first.IsTargetColumnAutoIncrement && !first.Nullable);
            Assert.True(mapping.ContainsSourceColumn("First") && mapping.ContainsTargetColumn("[LastName]"));
            Assert.False(mapping.ContainsSourceColumn("first"));
            Assert.Null(mapping.FindMappingBySourceIndex(1));
            Assert.Throws<Exception>(() => mapping.GetMappingBySourceIndex(1));
            Assert.Throws<Exception>(() => mapping.GetMappingByTargetColumn("[Missing]"));
            // Widths follow the order items were added, with -1 for the item whose width was never
            // set.
            Assert.Equal(new[] { -1, 10 }, mapping.FieldWidths);
            Assert.Equal(new[] { "Last:[LastName]", "First:[ID]" }, mapping.ToXML().Entries.Select(e => e.SourceColumn + ":" + e.TargetColumn).ToArray());
        }

        [Fact]
        public void RemovingBySourceColumnRenumbersTheRest()
        {
            var mapping = new SchemaMapping();
            mapping.Add("A", 0, "[A]", typeof(string), true, false, false);
            mapping.Add("B", 1, "[B]", typeof(string), true, false, false);
            SchemaMappingItem c = mapping.Add("C", 2, "[C]", typeof(string), true, false, false);

            mapping.RemoveBySourceColumn("A");
            mapping.RemoveBySourceColumn("Missing");

            Assert.Equal(2, mapping.Count);
            Assert.False(mapping.ContainsTargetColumn("[A]"));
            // Removing "A" moves C from position 2 to 1, and its logical name follows the
            // position, while SourceIndex keeps 2.
            Assert.Equal(1, c.Index);
            Assert.Equal("Column1", c.LogicalColumnName);
            Assert.Equal(2, c.SourceIndex);
        }
    }
}
