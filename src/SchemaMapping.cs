/*
 * Maps columns of an import source, by name and position, to target table columns and keeps the
 * entries in order. Entries live in a list, and each item's Index mirrors its position there. Two
 * dictionaries give direct lookup by source column name and by target column name, and Add and
 * RemoveBySourceColumn keep all three in step. Lookup by source position scans the list; Find
 * methods return null on a miss while Get methods throw, and ToXML keeps only the source and
 * target names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Common;

namespace TELLENOR
{
    [Serializable]
    public class SchemaMapping
    {

        #region [DB]

        // this name is shared between PrintSummary (template designer) and ImportSettings
        public const string IMPORT_DATE_COLUMN_NAME = "[ImportDate]";

        #endregion

        // mapping target columns
        List<SchemaMappingItem> items;

        // sourceColumn -> SchemaMappingItem
        Dictionary<string, SchemaMappingItem> sourceToItem;

        // targetColumn -> SchemaMappingItem
        Dictionary<string, SchemaMappingItem> targetToItem;

        public SchemaMapping()
        {
            this.items = new List<SchemaMappingItem>();
            this.sourceToItem = new Dictionary<string, SchemaMappingItem>();
            this.targetToItem = new Dictionary<string, SchemaMappingItem>();
        }

        public SchemaMappingItem Add(string sourceColumn, int sourceIndex, string targetColumn, Type dataType, bool nullable, bool isPK, bool isTargetColumnAutoIncrement)
        {

            // The new item's Index is the current Count, so the first entry gets 0 and its
            // LogicalColumnName is Column0.
            var item = new SchemaMappingItem(sourceColumn, sourceIndex, targetColumn, this.items.Count, dataType, nullable, isPK, isTargetColumnAutoIncrement);

            this.items.Add(item);

            // Indexer assignment replaces an existing key rather than throwing. Adding a second
            // entry for the same source or target column therefore leaves both in the list, while
            // lookup returns only the newer one.
            this.sourceToItem[sourceColumn] = item;
            this.targetToItem[targetColumn] = item;

            return item;
        }

        public SchemaMappingItem Add(string sourceColumn, int sourceIndex, DataColumn targetColumn, bool isPK)
        {

            // Takes the target name, type, nullability and auto-increment flag from the DataColumn
            // itself.
            return this.Add(sourceColumn, sourceIndex, targetColumn.ColumnName, targetColumn.DataType, targetColumn.AllowDBNull, isPK, targetColumn.AutoIncrement);
        }
        

        public SchemaMappingItem FindMappingBySourceColumn(string columnName)
        {

            SchemaMappingItem item;

            if (!this.sourceToItem.TryGetValue(columnName, out item)) return null;

            return item;
        }

        public SchemaMappingItem FindMappingBySourceIndex(int columnIndex)
        {

            // A linear scan that returns the first entry with that source position, since no
            // dictionary is kept for positions.
            foreach (var item in this.items)
            {

                if (item.SourceIndex == columnIndex) return item;
            }

            return null;
        }

        public SchemaMappingItem FindMappingByTargetColumn(string targetColumn)
        {

            SchemaMappingItem item;

            if (!this.targetToItem.TryGetValue(targetColumn, out item)) return null;

            return item;
        }

        public SchemaMappingItem GetMappingByTargetColumn(string targetColumn)
        {

            var mapping = FindMappingByTargetColumn(targetColumn);

            // Throws instead of returning null, for callers that treat a missing mapping as an
            // error.
            if (mapping == null) throw new Exception("Mapping definition for target column: " + targetColumn + " was not found");

            return mapping;
        }

        public SchemaMappingItem GetMappingBySourceIndex(int sourceIndex)
        {

            var mapping = FindMappingBySourceIndex(sourceIndex);

            if (mapping == null) throw new Exception("Mapping definition for source index: " + sourceIndex + " was not found");

            return mapping;
        }

        public bool ContainsSourceColumn(string sourceColumn)
        {

            return this.sourceToItem.ContainsKey(sourceColumn);
        }

        public bool ContainsTargetColumn(string targetColumn)
        {

            return this.targetToItem.ContainsKey(targetColumn);

        }

        public void RemoveBySourceColumn(string sourceColumn)
        {

            // Only the first entry with a matching source column is removed. With no match nothing
            // is removed, but the renumbering below still runs.
            for (int i = 0; i < this.items.Count; i++)
            {

                var item = this.items[i];

                if (item.SourceColumn == sourceColumn)
                {

                    // Both dictionary keys go with the item, so later Contains and Find calls no
                    // longer see it.
                    this.sourceToItem.Remove(item.SourceColumn);
                    this.targetToItem.Remove(item.TargetColumn);
                    this.items.RemoveAt(i);
                    break;
                }
            }

            // Renumbers every remaining entry to its list position. Example: entries A, B, C at 0,
            // 1, 2; removing B leaves C at Index 1, so its LogicalColumnName changes from Column2
            // to Column1.
            for (int i = 0; i < this.items.Count; i++)
            {

                var item = this.items[i];

                item.OnIndexChanged(i);
            }

        }

        public IEnumerable<SchemaMappingItem> Items { get { return this.items; } }

        public bool IsEmpty { get { return this.items.Count == 0; } }

        public int Count { get { return this.items.Count; } }

        // an array of target columns widths (array length equals to Count property)
        public int[] FieldWidths
        {

            get
            {

                // One width per entry in list order; entries never given a width report -1.
                return this.items.Wrap().Select(item => item.FieldWidth).ToArray();
            }
        }

        public SchemaMappingXml ToXML()
        {

            // Only source and target names are written; positions, data types and flags are not
            // part of the xml.
            var xml = new SchemaMappingXml();

            foreach (var item in this.items)
            {

                xml.Entries.Add(new SchemaMappingItemXml()
                {
                    SourceColumn = item.SourceColumn,
                    TargetColumn = item.TargetColumn
                });
            }

            return xml;
        }
    }

    /// <summary>
    /// A serializable list of source-to-target name pairs, as produced by SchemaMapping.ToXML.
    /// </summary>
    public class SchemaMappingXml
    {

        public List<SchemaMappingItemXml> Entries { get; set; }

        public SchemaMappingXml()
        {
            this.Entries = new List<SchemaMappingItemXml>();
        }
    }

    public class SchemaMappingItemXml
    {

        public string SourceColumn { get; set; }

        public string TargetColumn { get; set; }
    }

    /// <summary>
    /// Describes one mapped column; everything except Index and FieldWidth is fixed at
    /// construction.
    /// </summary>
    [Serializable]
    public class SchemaMappingItem
    {

        // source column
        string sourceColumn;

        // source index - index of the source column
        int sourceIndex;

        // 1:1 target colum name, for example, "[FirstName]"
        string targetColumn;

        // reflects item's order in the mapping
        int index;

        // data type of the target column
        Type dataType;

        // indicates whether target column can be null
        bool nullable;

        // primary key 
        bool isPK;

        /// <summary>
        /// Comes from DataColumn.AutoIncrement when the item is added from a DataColumn.
        /// </summary>
        bool isTargetColumnAutoIncrement;

        /// <summary>
        /// Stays -1 until a width is assigned through FieldWidth.
        /// </summary>
        int fieldWidth = -1;

        public SchemaMappingItem(string sourceColumn, int sourceIndex, string targetColumn, int index, Type dataType, bool nullable, bool isPK, bool isTargetColumnAutoIncrement)
        {
            this.sourceColumn = sourceColumn;
            this.sourceIndex = sourceIndex;
            this.targetColumn = targetColumn;
            this.index = index;
            this.dataType = dataType;
            this.nullable = nullable;
            this.isPK = isPK;
            this.isTargetColumnAutoIncrement = isTargetColumnAutoIncrement;
        }

        public string SourceColumn { get { return this.sourceColumn; } }

        public int SourceIndex { get { return this.sourceIndex; } }

        public string TargetColumn { get { return this.targetColumn; } }

        public int Index { get { return this.index; } }
        /// <summary>
        /// Internal so that only the owning mapping renumbers items, keeping Index equal to the
        /// list position.
        /// </summary>
        internal void OnIndexChanged(int newIndex)
        {
            this.index = newIndex;
        }

        public Type DataType { get { return this.dataType; } }

        public bool Nullable { get { return this.nullable; } }

        public bool IsPK { get { return this.isPK; } }

        public bool IsTargetColumnAutoIncrement { get { return isTargetColumnAutoIncrement; } }

        public string LogicalColumnName
        {
            get
            {

                // Derived from position, e.g. Index 3 gives Column3, so the name changes when an
                // earlier entry is removed.
                return "Column" + this.Index;
            }
        }

        public int FieldWidth
        {
            get { return fieldWidth; }
            set { fieldWidth = value; }
        }

        public object GetValueFromSourceRow(object[] row)
        {

            // Reads by source position, not by name; a row shorter than SourceIndex + 1 makes the
            // array access throw IndexOutOfRangeException.
            return row[this.SourceIndex];
        }
    }

}
