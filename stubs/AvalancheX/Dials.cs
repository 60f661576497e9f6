// Stand-in for the AvalancheX dials (code tables): the framework holds no dial data, it asks the
// loader that the host sets in ToolSupport.DialLoader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AvalancheX.Tools
{
    /// <summary>
    /// One entry of a dial.
    /// </summary>
    public class DialEntry
    {
        public int ID { get; set; } = int.MinValue;

        public string Code { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public DialEntry Clone() => (DialEntry)MemberwiseClone();
    }

    /// <summary>
    /// A code table: entries with ID, Code and Name, and typed columns in derived entries.
    /// </summary>
    public class Dial
    {
        protected List<DialEntry> Items { get; private set; } = new List<DialEntry>();

        public void Fill(IEnumerable<DialEntry> entries)
        {
            Items.AddRange(entries);
        }

        /// <summary>
        /// Gets the first entry whose property named by the column equals the value.
        /// </summary>
        public DialEntry GetEntry(string column, object value)
        {
            return Items.FirstOrDefault(i => Equals(i.GetType().GetProperty(column)?.GetValue(i), value));
        }

        public Dial GetClone(bool deep)
        {
            return Clone(deep, null);
        }

        /// <summary>
        /// Gets a new dial over the same entries, in a list of its own when copyList is set.
        /// </summary>
        public Dial GetShallowCopy(bool copyList)
        {
            Dial dial = (Dial)MemberwiseClone();
            dial.Items = copyList ? Items.ToList() : Items;
            return dial;
        }

        protected Dial Clone(bool deep, Func<DialEntry, bool> filter)
        {
            Dial dial = (Dial)MemberwiseClone();
            dial.Items = Items.Where(filter ?? (i => true)).Select(i => deep ? i.Clone() : i).ToList();
            return dial;
        }
    }

    /// <summary>
    /// A dial with typed entries.
    /// </summary>
    public class Dial<TDial, TEntry> : Dial, IEnumerable<TEntry>
        where TDial : Dial<TDial, TEntry>
        where TEntry : DialEntry
    {
        public new TEntry GetEntry(string column, object value)
        {
            return (TEntry)base.GetEntry(column, value);
        }

        public TDial GetClone(bool deep, Func<TEntry, bool> filter = null)
        {
            return (TDial)Clone(deep, filter == null ? null : i => filter((TEntry)i));
        }

        public IEnumerator<TEntry> GetEnumerator() => Items.Cast<TEntry>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The dials that a view model requires, loaded before its model.
    /// </summary>
    public sealed class DialContainer
    {
        private readonly Dictionary<string, Dial> _dials = new Dictionary<string, Dial>();

        public async Task LoadAsync(IEnumerable<string> codes)
        {
            foreach (string code in codes)
            {
                _dials[code] = await ToolSupport.GetDialAsync(code, null);
            }
        }

        public Dial GetDial(string code)
        {
            return _dials[code];
        }
    }

    /// <summary>
    /// Restricts a loaded dial to the entries whose column holds one of the values.
    /// </summary>
    public sealed class DialFilteringCriteria
    {
        public string Column { get; private set; }

        public int[] Values { get; private set; }

        public static DialFilteringCriteria Contains(string column, int[] values)
        {
            return new DialFilteringCriteria { Column = column, Values = values };
        }
    }

    public static class ToolSupport
    {
        /// <summary>
        /// Gets or sets the loader of dials; the host sets it at start.
        /// </summary>
        public static Func<string, DialFilteringCriteria, Task<Dial>> DialLoader { get; set; }

        public static Task<Dial> GetDialAsync(string code, DialFilteringCriteria criteria)
        {
            return DialLoader(code, criteria);
        }
    }
}
