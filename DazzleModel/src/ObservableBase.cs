using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml;

namespace Dazzle.Model
{
    /// <summary>
    /// The names changed by one outermost change, in the order they were first noted.
    /// </summary>
    public struct PropertyChangeBlock
    {
        internal List<string> Names;
    }

    /// <summary>
    /// Base for bindable model objects. A change opens a block; OnPropertyChanges may add dependent
    /// names to it, and each name in the block is raised once when the outermost change ends.
    /// </summary>
    public abstract class ObservableBase : INotifyPropertyChanged, IDbDump
    {
        private readonly object sync = new object();
        private PropertyChangeBlock openBlock;
        private int depth;

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract void DbDumpChild(XmlElement parent, string options);

        /// <summary>
        /// Writes each public property of a simple type as an attribute.
        /// </summary>
        public virtual void DbDumpSelf(XmlElement self, string options)
        {
            foreach (PropertyInfo p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                Type t = p.PropertyType;
                if (p.GetIndexParameters().Length == 0 && (t.IsPrimitive || t.IsEnum || t == typeof(string)))
                {
                    self.SetAttribute(p.Name, Convert.ToString(p.GetValue(this, null)));
                }
            }
        }

        /// <summary>
        /// Notes a change of name and of the names that depend on it.
        /// </summary>
        protected void NotifyPropertyChanged(string name)
        {
            Change(name, true);
        }

        /// <summary>
        /// Notes a change of name alone, without asking OnPropertyChanges for dependent names.
        /// </summary>
        protected void NotifyPropertyChanged_NoCheck(string name)
        {
            Change(name, false);
        }

        /// <summary>
        /// Adds name to the open block; a name already in it is not looked at again.
        /// </summary>
        protected void NotifyPropertyChanged(ref PropertyChangeBlock block, string name)
        {
            if (block.Names.Contains(name))
            {
                return;
            }
            block.Names.Add(name);
            OnPropertyChanges(ref block, name);
        }

        /// <summary>
        /// Called under the object's lock for each name added to a block; overrides add the
        /// names that depend on it.
        /// </summary>
        protected virtual void OnPropertyChanges(ref PropertyChangeBlock block, string name)
        {
        }

        protected static bool Eq(string a, string b)
        {
            return string.Equals(a, b, StringComparison.Ordinal);
        }

        private void Change(string name, bool withDependents)
        {
            List<string> raise = null;
            lock (sync)
            {
                if (depth++ == 0)
                {
                    openBlock.Names = new List<string>();
                }
                try
                {
                    if (withDependents)
                    {
                        NotifyPropertyChanged(ref openBlock, name);
                    }
                    else if (!openBlock.Names.Contains(name))
                    {
                        openBlock.Names.Add(name);
                    }
                }
                finally
                {
                    if (--depth == 0)
                    {
                        raise = openBlock.Names;
                        openBlock.Names = null;
                    }
                }
            }
            if (raise != null)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                foreach (string n in raise)
                {
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs(n));
                    }
                }
            }
        }
    }
}
