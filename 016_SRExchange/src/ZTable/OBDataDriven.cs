/*
 * Keeps OB measurement entries in the order they are added and looks one up by report description
 * or by column name. Each lookup returns the first match, so with duplicates the earliest entry
 * wins, and a miss gives null, which the Contains methods turn into false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZTable
{
    /// <summary>
    /// The OB measurements defined in the database measure table: columns found by report
    /// description or by measurement (column) name.
    /// </summary>
    public class OBDataDriven
    {
        private List<OBColumnValue> columns = new List<OBColumnValue>();

        public void AddFetusAColumn(string dbName, string description)
        {
            columns.Add(new OBColumnValue(dbName, description));
        }

        public bool ContainsDescription(string description)
        {
            return FetchByDescription(description) != null;
        }

        public OBColumnValue FetchByDescription(string description)
        {
            // Ordinal and case-sensitive, so "Femur" does not find "femur"; a null description
            // matches an entry whose description is null.
            return columns.FirstOrDefault(c => string.Equals(c.Description, description));
        }

        public bool ContainsMeasurement(string measurement)
        {
            return FetchByMeasurement(measurement) != null;
        }

        public OBColumnValue FetchByMeasurement(string measurement)
        {
            // Ignores case, so "fl" finds a column stored as "FL".
            return columns.FirstOrDefault(c => string.Equals(c.Column, measurement, StringComparison.OrdinalIgnoreCase));
        }
    }
}
