using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.ZenviNix.WebApi;
using PriraTor.UI.Wpf.Helpers.CollectionView;
using System.Windows.Controls;

namespace PriraTor.Connectors.ZenviNix.UI.BuildingSearch
{
    public enum SearchOperator
    {
        Equals,
        NotEquals
    }
}
