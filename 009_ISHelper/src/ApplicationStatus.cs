namespace IS.Helper
{
    /// <summary>
    /// What the shell's status bar shows: the last status text, whether a long job or the
    /// integrator is running, and the simulation speed.
    /// </summary>
    public class ApplicationStatus : Base
    {
        private string _StatusText;
        private bool _IsBusy;
        private bool _IsIntegratorRunning;
        private double _Speed;

        /// <summary>
        /// The setters are private, so callers change the status only through the methods below.
        /// Every set raises a change notice, even when the value is unchanged.
        /// </summary>
        public string StatusText
        {
            get { return _StatusText; }
            private set
            {
                _StatusText = value;
                OnChange("StatusText");
            }
        }

        public bool IsBusy
        {
            get { return _IsBusy; }
            private set
            {
                _IsBusy = value;
                OnChange("IsBusy");
            }
        }

        public bool IsIntegratorRunning
        {
            get { return _IsIntegratorRunning; }
            private set
            {
                _IsIntegratorRunning = value;
                OnChange("IsIntegratorRunning");
            }
        }

        public double Speed
        {
            get { return _Speed; }
            private set
            {
                _Speed = value;
                OnChange("Speed");
            }
        }

        public void UpdateStatus(string status)
        {
            StatusText = status;
        }

        /// <summary>
        /// Start and Finish do not nest: one Finish clears IsBusy after any number of Starts.
        /// </summary>
        public void Start()
        {
            IsBusy = true;
        }

        public void Finish()
        {
            IsBusy = false;
        }

        public void StartIntegrator()
        {
            IsIntegratorRunning = true;
        }

        public void StopIntegrator()
        {
            IsIntegratorRunning = false;
        }

        public void ShowSpeed(double speed)
        {
            Speed = speed;
        }
    }
}
