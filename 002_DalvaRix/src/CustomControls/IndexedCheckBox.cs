/*
 * A Windows Forms check box with two extra stored values, a ControlGroup tag and an integer index,
 * that do not change how the box itself behaves.
 */
using System;
using System.Windows.Forms;

namespace DalvaRix.CustomControls
{
    public class IndexedCheckBox : CheckBox
    {
        private ControlGroup _Group;
        public ControlGroup Group
        {
            get { return _Group; }
            set { _Group = value; }
        }
        /// <summary>
        /// The index starts at 0, and Group keeps its default of Local_Protocol because that member
        /// has the value 0.
        /// </summary>
        public IndexedCheckBox()
            : base()
        {
            _Index = 0;
        }

        public IndexedCheckBox(int Index)
            : base()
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
