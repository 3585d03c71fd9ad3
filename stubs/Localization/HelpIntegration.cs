// Stand-in for the suite's HTML help library: the contract of the helper that shows a help topic.
namespace AspenTech.HtmlHelp.HelpIntegration
{
    public interface IHtmlHelpHelper
    {
        void HtmlHelpDisplayF1Link(string link);
    }
}
