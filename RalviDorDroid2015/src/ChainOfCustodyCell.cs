/*
 * Shows a list of custody assignments as one cell. The cell's layout is inflated, and one row per
 * assignment is appended to its root view group, each giving a date, a display name and a full
 * address.
 */
using System.Collections.Generic;
using RalviDor.Core;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace RalviDor.Droid2015
{
	public class ChainOfCustodyCell : ProductInfoCell
	{
        private IList<Assignment> mAssignments;

        public ChainOfCustodyCell(IList<Assignment> assignments)
		{
            mAssignments = assignments;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// Rows are added only when the layout is freshly inflated; a recycled convertView is
			// returned as is, with the rows it got when it was inflated.
			if (convertView == null)
			{
				LayoutInflater inflater = LayoutInflater.From(parent.Context);
                convertView = inflater.Inflate(Resource.Layout.cell_chain_of_custody, parent, false);
			    ViewGroup root = ViewHolder.Get<ViewGroup>(convertView, Resource.Id.root_view);
                foreach (var assignment in mAssignments)
                {
                    this.AddChainItem(assignment, inflater, root);
                }
			} 

			return convertView;
		}

		public override CellType Type
		{
            get { return CellType.ChainOfCustody; }
		}

        private void AddChainItem(Assignment assignment, LayoutInflater inflater, ViewGroup root)
        {
            View itemView = inflater.Inflate(Resource.Layout.coc_item_row, root, false);
            TextView assignedDateTextView = itemView.FindViewById<TextView>(Resource.Id.tv_assignment_date);
            TextView locationNameTextView = itemView.FindViewById<TextView>(Resource.Id.tv_assignment_location);
            // Inflating with the root passed gives the row the root's kind of layout parameters,
            // so vertical margins apply only when those are LinearLayout parameters.
            LinearLayout.LayoutParams layoutParams = itemView.LayoutParameters as LinearLayout.LayoutParams;
            if (layoutParams != null)
            {
                int marginTop = root.Context.Resources.GetDimensionPixelSize(Resource.Dimension.coc_item_vertical_padding);
                layoutParams.SetMargins(0, marginTop, 0, marginTop);
            }
            // With no location the participant is shown instead, and the chain name is preferred
            // over the plain name after the date.
            var location = assignment.Location ?? assignment.Participant; 
            assignedDateTextView.Text = string.Format("{0} {1}", assignment.FormattedDate, location.ChainName ?? location.Name);
            locationNameTextView.Text = location.FullAddress;
            root.AddView(itemView);
        }
    }
}
