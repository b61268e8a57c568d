/*
 * A Windows Forms combo box that carries a ControlGroup tag and an integer index, both plain
 * values read and written through properties.
 */
using System;
using System.Windows.Forms;

namespace DalvaRix.CustomControls
{
    public class IndexedComboBox : ComboBox
    {
        private ControlGroup _Group;
        public ControlGroup Group
        {
            get { return _Group; }
            set { _Group = value; }
        }

        public IndexedComboBox() : base()
        {
            _Index = 0;
        }

        /// <summary>
        /// The index is stored exactly as given, without any range check.
        /// </summary>
        public IndexedComboBox(int Index) : base()
        {
            _Index = Index;
        }

        private int _Index;
        public int Index
        {
            get { return _Index; }
            set { _Index = value; }
        }
    }
}
