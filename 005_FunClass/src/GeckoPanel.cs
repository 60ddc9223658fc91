using System.Windows.Forms;
namespace FunClass
{
    /// <summary>The panel that holds one tab's page (a browser or a hosted program).</summary>
    public class GeckoPanel : Panel
    {
    }
}
