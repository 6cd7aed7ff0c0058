// Stand-in for two types of the VSTO runtime (Microsoft.Office.Tools and Microsoft.Office.Tools.Ribbon) that
// the add-in's copy of the Factory interface names; the add-in uses no member of either.
namespace Microsoft.Office.Tools
{
    public interface IHostItemProvider
    {
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public interface RibbonFactory
    {
    }
}
