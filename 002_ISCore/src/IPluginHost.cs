/*
 * Callback contract through which a plugin hands feedback text to its host, passing itself as the
 * second argument.
 */
namespace IS.Core
{
    public interface IPluginHost
    {
        void Feedback(string Feedback, IPlugin Plugin);
    }
}
