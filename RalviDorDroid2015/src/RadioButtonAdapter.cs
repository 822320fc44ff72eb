using Android.Widget;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Single-choice rows: a row's radio button carries its position in its tag, and checking it
    /// moves CheckedPosition there.
    /// </summary>
    public abstract class RadioButtonAdapter<T> : AitAdapter<T>, CompoundButton.IOnCheckedChangeListener
    {
        /// <summary>
        /// -1 while nothing is checked.
        /// </summary>
        public int CheckedPosition { get; set; } = -1;

        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            int position = (int)buttonView.Tag;
            if (isChecked && position != CheckedPosition)
            {
                CheckedPosition = position;
                NotifyDataSetChanged();
            }
        }
    }
}
