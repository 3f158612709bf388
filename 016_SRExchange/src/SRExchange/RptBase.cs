/*
 * Base for report items: each instance takes a sequential ID, stores its initial visibility as the
 * strings "yes" or "no", and holds a menu label that may contain macros. Visibility and label
 * changes are reported through PropertyChanged. The owning exchange object comes from the virtual
 * srExch, which is null here, so subclasses must supply it before labels with '$' are read or any
 * label is changed.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace SRExchange
{
    public class RptBase
     :
     INotifyPropertyChanged {
        protected string _menuString;
        /// <summary>
        /// Shared by all instances; each constructor takes the next value, so the first item gets 0
        /// and the second gets 1.
        /// </summary>
        private static int IDCounter = 0;
        private int myID = 0;
        protected bool _isInHideSpec;
        private string _isInitialVisible;

        /// <summary>
        /// Starts with an empty handler, so raising the event with no subscribers does nothing.
        /// </summary>
        public event PropertyChangedEventHandler
            PropertyChanged = new PropertyChangedEventHandler(
                (c, d) => { }
                );
        protected RptBase() {
            isInitialVisible = "yes";
            _isInHideSpec = false;
            myID = IDCounter++;
        }

        protected void Assert(bool condition, string message) {
            // With the base srExch returning null, assertions are silently ignored.
            if (srExch != null)
                srExch.Assert(condition, message);
        }

        public int ID() {
            return myID;
        }

        public virtual bool rptEnabled {
            get { return true; }
        }

        public bool isInHideSpec() { return _isInHideSpec; }

        /// <summary>
        /// Flips visibility to "no", which raises a change event only if it was "yes" before.
        /// </summary>
        public void SetInHideSpec() {
            _isInHideSpec = true;
            this.isInitialVisible = "no";
        }

        public virtual string isInitialVisible {
            get { return _isInitialVisible; }
            internal set
            {
                // Notifies only on a real change, so setting the same value twice raises one
                // event.
                if (_isInitialVisible != value) {
                    _isInitialVisible = value;
                    RaiseEvent("isInitialVisible");
                }
            }
        }

        public virtual RptSection.SectType secType {
            get { return RptSection.SectType.unknown; }
        }
        internal virtual SrExchange srExch {
            get { return null; }
        }
        public virtual bool isHiddenByTable {
            get { return false; }
        }

        public string menuString {
            get { return this.GetMenuString(); }
            set { this.SetMenuString(value); }
        }
        //-----------------------------------------------------------------------------
        public string menuStringPreview() {
            if (!srExch.designerPreviewMode || srExch.designerSpellCheckMode)
                return this.menuString;
            // Preview wraps the raw label, not its macro expansion; for example, "Total" becomes "
            // <ins>[Total]</ins>&nbsp;&nbsp;". Spell-check mode gets the expanded label even while
            // previewing.
            return " <ins>[" + _menuString + "]</ins>&nbsp;&nbsp;";
        }
        //-----------------------------------------------------------------------------
        protected virtual string GetMenuString() {
            string menuStringExpanded = this._menuString;
            // Only labels containing '$' go through macro expansion; null or plain labels are
            // returned as stored.
            if (menuStringExpanded != null && menuStringExpanded.Contains('$')) {
                menuStringExpanded = this.srExch.dbMacro.ExpandMacros(
                    menuStringExpanded, true, null);
            }
            return menuStringExpanded;
        }
        //-----------------------------------------------------------------------------
        protected virtual string SetMenuString(string value_in) {
            var old = _menuString;
            _menuString = value_in;
            // Marks the exchange dirty and notifies only when the label actually changes; the
            // previous label is returned either way.
            if (old != _menuString) {
                srExch.SetDirty();
                OnPropertyChange("menuString");
            }
            return old;
        }
        //-----------------------------------------------------------------------------
        public void SetInitialVisible() {
            this.isInitialVisible = "yes";
            // The setter already raised the event if the value changed, so a switch from "no"
            // gives two notifications and an item already "yes" gives one.
            OnPropertyChange("isInitialVisible");
        }

        protected virtual void
        OnPropertyChange(string property) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new
                    PropertyChangedEventArgs(property));
            }
        }

        internal virtual void
        RaiseEvent(string eventString_in) {
            OnPropertyChange(eventString_in);
        }
        //-----------------------------------------------------------------------------
    }
}
