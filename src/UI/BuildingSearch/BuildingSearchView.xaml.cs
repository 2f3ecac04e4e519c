/*
 * WPF window for searching buildings within one division, opened modally through a static helper
 * that connects it to a presenter.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.ZenviNix.WebApi;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace PriraTor.Connectors.ZenviNix.UI.BuildingSearch
{
    public enum SearchOperator
    {
        Equals,
        NotEquals
    }

    public partial class BuildingSearchView : Window
    {
        public BuildingSearchView()
        {
            InitializeComponent();
        }

        // Shows the building search modally over the owner window; true with the chosen building when Select closed it.
        public static bool ShowDialog(IContext context, ZenviNixApiClient api_client, string division_id, IntPtr owner_window, out BuildingSummary building)
        {
            var presenter = new BuildingSearchPresenter(context, api_client, division_id);
            // Setting the native owner handle keeps the dialog above the host window even though
            // that window is given only as an IntPtr.
            new WindowInteropHelper(presenter.View).Owner = owner_window;

            // A dialog result other than true, or a presenter without a selection, yields null and
            // therefore false.
            building = presenter.View.ShowDialog() == true ? presenter.SelectedItem : null;
            return building != null;
        }
    }
}
