/*
 * Contract for an object that exposes read-only header text and a parameterless Save operation.
 */
namespace IS.Core
{
    public interface IConfiguration
    {
        string Header { get; }

        void Save();
    }
}
