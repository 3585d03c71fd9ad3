/*
 * Holds one loaded plugin together with the path of the assembly it came from; each setter raises
 * the base change notification only when the new value differs from the stored one.
 */
using IS.Helper;

namespace IS.Core
{
    public class AvailablePlugin: Base
    {
        private IPlugin _Instance;

        public IPlugin Instance
        {
            get { return _Instance; }
            set
            {
                if (_Instance == value)
                    return;

                _Instance = value;
                OnChange("Instance");
            }
        }

        private string _AssemblyPath;

        public string AssemblyPath
        {
            get { return _AssemblyPath; }
            set
            {
                if (_AssemblyPath == value)
                    return;

                _AssemblyPath = value;
                OnChange("AssemblyPath");
            }
        }


        /// <summary>
        /// Reads Instance.Name, so Instance must be set before this is called.
        /// </summary>
        public override string ToString()
        {
            return this.Instance.Name;
        }
    }
}
