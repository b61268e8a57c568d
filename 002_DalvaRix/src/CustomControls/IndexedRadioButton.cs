/*
 * A Windows Forms radio button with a ControlGroup tag and an integer index attached, both plain
 * settable values.
 */
using System;
using System.Windows.Forms;

namespace DalvaRix.CustomControls
{
    public class IndexedRadioButton : RadioButton
    {
        private ControlGroup _Group;
        public ControlGroup Group
        {
            get { return _Group; }
            set { _Group = value; }
        }
        /// <summary>
        /// The index starts at 0, and Group defaults to Local_Protocol because that enum member is
        /// 0.
        /// </summary>
        public IndexedRadioButton()
            : base()
        {
            _Index = 0;
        }

        public IndexedRadioButton(int Index)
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
