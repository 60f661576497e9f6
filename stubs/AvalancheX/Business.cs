// Stand-in for the AvalancheX business framework: the bases of the library's business objects
// and lists. Saving runs the object's own insert, update or delete.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AvalancheX.Client;
using AvalancheX.Data;
using AvalancheX.Validation;

namespace AvalancheX.Business
{
    public class ChildChangedEventArgs : EventArgs
    {
        public ChildChangedEventArgs(PropertyChangedEventArgs propertyChangedArgs)
        {
            PropertyChangedArgs = propertyChangedArgs;
        }

        public PropertyChangedEventArgs PropertyChangedArgs { get; }
    }

    public interface INotifyChildChanged
    {
        event EventHandler<ChildChangedEventArgs> ChildChanged;
    }

    public interface ISavable
    {
        bool IsSavable { get; }

        Task<object> SaveObjectAsync();
    }

    /// <summary>
    /// Base of an editable business object.
    /// </summary>
    public abstract class BusinessBase<T> : ObservableBase, ISavable, INotifyChildChanged, IDataMessageInfo
        where T : BusinessBase<T>
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event EventHandler<ChildChangedEventArgs> ChildChanged;

        public bool IsNew { get; private set; } = true;

        public bool IsDirty { get; private set; } = true;

        public bool IsDeleted { get; private set; }

        public bool IsReadOnly { get; set; }

        public object Parent { get; set; }

        public virtual bool IsValid => !GetAllMessages().Any(i => i.Severity == RuleSeverity.Error);

        public virtual bool IsSavable => IsDirty && IsValid && !IsReadOnly;

        /// <summary>
        /// Gets the messages of the broken rules.
        /// </summary>
        public virtual IEnumerable<IDataMessage> GetAllMessages()
        {
            return Enumerable.Empty<IDataMessage>();
        }

        /// <summary>
        /// Inserts, updates or deletes the object on the database and gives back the saved object.
        /// </summary>
        public virtual async Task<T> SaveAsync()
        {
            if (IsReadOnly || !IsValid)
            {
                throw new InvalidOperationException(Properties.Resources.NoSaveInvalidException);
            }
            if (IsDeleted)
            {
                if (!IsNew)
                {
                    await DeleteAsync();
                }
                MarkNew();
                return (T)this;
            }
            if (IsNew)
            {
                await InsertAsync();
            }
            else if (IsDirty)
            {
                await UpdateAsync();
            }
            MarkOld();
            return (T)this;
        }

        async Task<object> ISavable.SaveObjectAsync()
        {
            return await SaveAsync();
        }

        /// <summary>
        /// Gets the value of a property kept by this base, or the default while it has none.
        /// </summary>
        protected TValue Get<TValue>(TValue defaultValue, [CallerMemberName] string propertyName = null)
        {
            return _values.TryGetValue(propertyName, out object value) ? (TValue)value : defaultValue;
        }

        /// <summary>
        /// Sets the value of a property kept by this base; a change raises PropertyChanged.
        /// </summary>
        protected void Set<TValue>(TValue value, [CallerMemberName] string propertyName = null)
        {
            if (!_values.TryGetValue(propertyName, out object oldValue) || !Equals(oldValue, value))
            {
                _values[propertyName] = value;
                OnPropertyChanged(propertyName);
            }
        }

        protected abstract Task InsertAsync();

        protected abstract Task UpdateAsync();

        protected virtual Task DeleteAsync()
        {
            throw new NotSupportedException();
        }

        protected void MarkOld()
        {
            IsNew = false;
            IsDirty = false;
        }

        protected void MarkNew()
        {
            IsNew = true;
            IsDirty = true;
            IsDeleted = false;
        }

        protected void MarkDeleted()
        {
            IsDeleted = true;
            IsDirty = true;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            IsDirty = true;
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Passes the changes of a child object or list on as this object's child changes.
        /// </summary>
        protected void OnChildChanged(object sender, ChildChangedEventArgs e)
        {
            IsDirty = true;
            ChildChanged?.Invoke(sender, e);
        }
    }

    /// <summary>
    /// Base of a list of business objects; the items' property changes are its child changes.
    /// </summary>
    public class BusinessListBase<TItem> : ObservableCollection<TItem>, INotifyChildChanged
    {
        public event EventHandler<ChildChangedEventArgs> ChildChanged;

        public bool IsReadOnly { get; set; }

        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);
            if (item is INotifyPropertyChanged child)
            {
                child.PropertyChanged += OnItemPropertyChanged;
            }
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] is INotifyPropertyChanged child)
            {
                child.PropertyChanged -= OnItemPropertyChanged;
            }
            base.RemoveItem(index);
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ChildChanged?.Invoke(sender, new ChildChangedEventArgs(e));
        }
    }
}

namespace AvalancheX.Data
{
    using AvalancheX.Validation;

    /// <summary>
    /// An object that holds rule messages.
    /// </summary>
    public interface IDataMessageInfo
    {
        IEnumerable<IDataMessage> GetAllMessages();
    }

    public interface IDataMessage
    {
        RuleSeverity Severity { get; }

        string Description { get; }
    }
}

namespace AvalancheX.Validation
{
    public enum RuleSeverity
    {
        Information,
        Warning,
        Error
    }

    public sealed class DataMessage : AvalancheX.Data.IDataMessage
    {
        public DataMessage(RuleSeverity severity, string description)
        {
            Severity = severity;
            Description = description;
        }

        public RuleSeverity Severity { get; }

        public string Description { get; }
    }
}
