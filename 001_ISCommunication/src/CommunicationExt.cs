/*
 * Finds an external driver among the DLLs in the application's "additionaldrivers" folder and
 * forwards integrator start and stop, step execution and snapshot save and load to it.
 * InitialisationStarted reads the host name and port from the project globals and logs whether
 * they are usable. It then calls InitExtModule, which keeps the first exported type whose
 * GetConnectionType matches External_Module_Name in externalModuleInstance. Each forwarding method
 * runs its base-class version first, logs an error and returns if no driver was found, and logs
 * any exception from the driver call rather than throwing it.
 */
using IS.Core;
using IS.Helper;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IS.Communication
{
    /// <summary>
    /// Classe per a la gestió extesa de la comunicació utilitzant DLL d'integracions extretges del Framework
    /// </summary>
    public class CommunicationExt : CommunicationOpc
    {
        /// <summary>
        /// Null when the project gives no HostName; in the shown code it only decides which message
        /// is logged during initialisation.
        /// </summary>
        string _HostAddress;
        /// <summary>
        /// Zero means no usable port, both when HostPort is empty and when it does not parse as an
        /// integer.
        /// </summary>
        int _HostPort;
        /// <summary>
        /// Set by SetSpeed and only used in its trace message here.
        /// </summary>
        float speedFactor;
        /// <summary>
        /// Bound at run time, so a driver method that is missing or has another signature fails
        /// only when called, inside the caller's try block. It stays null until InitExtModule finds
        /// a match.
        /// </summary>
        dynamic externalModuleInstance;

        /// <summary>
        /// Constructor de la classe de comunicació
        /// </summary>
        /// <param name="project">projecte on es troben totes les variables i configuracions</param>
        public CommunicationExt(Project project) : base(project, true)
        {
            // Default speed factor of 1 until SetSpeed is called.
            speedFactor = 1f;
        }

        internal override void SetModuleName()
        {
            // For External_Module_Name "Ext" and an OriginalZipPath ending in "model.zip", the
            // name is "[Ext-model]".
            module_name = string.Format("[{0}-{1}]", _Project.Globals.External_Module_Name, Path.GetFileNameWithoutExtension(_Project.OriginalZipPath));
        }

        /// <summary>
        /// S'executa quan s'inicia el procés de comunicació
        /// </summary>
        /// <param name="project">projecte de definicions </param>
        internal override void InitialisationStarted(Project project)
        {
            try
            {
                if (string.IsNullOrEmpty(project.Globals.HostName))
                {
                    _HostAddress = null;
                }
                else
                {
                    _HostAddress = project.Globals.HostName;
                }

                if (string.IsNullOrEmpty(project.Globals.HostPort))
                {
                    _HostPort = 0;
                }
                else
                {
                    // int.TryParse sets _HostPort to 0 on failure, so "abc" gives 0 and then the
                    // error at the next check.
                    int.TryParse(project.Globals.HostPort, out _HostPort);
                }
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }

            // A missing host or port only logs an error; initialisation continues and
            // InitExtModule still runs, because the driver lookup does not use these values.
            if (string.IsNullOrEmpty(_HostAddress) || _HostPort == 0)
            {
                Logs.CurrentLog.AddNew("External server host name is not available. Cannot continue", LogType.Out_Error);
            }
            else
            {
                Logs.CurrentLog.AddNew(string.Format("Using External server host at '{0}'", _HostAddress), LogType.Out_Trace);
            }

            InitExtModule();
        }

        /// <summary>
        /// Estableix la comunicació amb un host extern
        /// </summary>
        /// <param name="project">projecte de definicions </param>
        /// <returns>retorna cert si tot ha anat bé</returns>
        internal override bool EstablishCommunication(Project project)
        {
            // The base connection is only set up when the project defines tags. The method returns
            // true either way.
            if (project.Tags.Any())
            {
                base.EstablishCommunication(project);
            }
            return true;
        }

        /// <summary>
        /// Left empty, so no extra variables are injected for this communication type.
        /// </summary>
        internal override void LoadVariables_InjectExtraVariables(Project project)
        {

        }

        /// <summary>
        /// Aquesta funció estableix la velocitat amb la que es vol que estigui executant-se el model
        /// </summary>
        /// <param name="speed"></param>
        public override void SetSpeed(double speed)
        {
            base.SetSpeed(speed);
            // Narrows the double to float to keep it in speedFactor.
            speedFactor = Convert.ToSingle(speed);

            // The integrator is stopped and started again after the base class has taken the new
            // speed. Each of these two calls runs its base version and then the driver call.
            StopIntegrator();
            Traza(String.Concat("Prepare to call to resume external communication with speed = ", speedFactor), LogType.Out_Trace);
            StartIntegrator();
        }

        public override void StartIntegrator()
        {
            // The base call runs before the driver check, so base-class state changes even when no
            // driver was loaded.
            base.StartIntegrator();
            try
            {
                if (externalModuleInstance == null)
                {
                    Traza("No external module initialized, can not start integrator", LogType.Out_Error);
                    return;
                }
                // The dynamic result is converted to string at run time; a driver that returns
                // another type throws, and the catch below logs it.
                string result = externalModuleInstance.StartIntegrator();
                Traza("Start integrator with return message:" + result, LogType.Out_Information);
            }
            catch (Exception ex)
            {
                Traza("External module error with start integrator:" + ex.Message, LogType.Out_Error);
            }
        }

        public override void StopIntegrator()
        {
            base.StopIntegrator();
            try
            {
                if (externalModuleInstance == null)
                {
                    Traza("No external module initialized, can not stop integrator", LogType.Out_Error);
                    return;
                }
                string result = externalModuleInstance.StopIntegrator();
                Traza("Stop integrator with return message:" + result, LogType.Out_Information);
            }
            catch (Exception ex)
            {
                Traza("External module error with stop integrator:" + ex.Message, LogType.Out_Error);
            }
          
        }

        /// <summary>
        /// Fa que l'host extern executi un pas
        /// </summary>
        public override void ExecuteNextStep()
        {
            // _stepsToExecute is nullable and must be set before a step can run.
            if (!_stepsToExecute.HasValue)
            {
                Logs.CurrentLog.AddNew("StepsToExecute have not been defined", LogType.Out_Error);
                return;
            }

            // No dispara si l'host está aturat, si els threads estan aturats o si el simulador està pausat
            if (_stopThreads || !_integratorRunning)
            {
                return;
            }

            try
            {
                if (externalModuleInstance == null)
                {
                    Traza("No external module initialized, can not execute next step", LogType.Out_Error);
                    return;
                }
                // Only reached when steps are defined, threads are not stopped and the integrator
                // is running.
                string result = externalModuleInstance.ExecuteNextStep();
                Traza("Execute next step with return message:" + result,LogType.Out_Information);
            }
            catch (Exception ex)
            {
                Traza("External module error with execute next step:" + ex.Message, LogType.Out_Error);
            }
        }

        /// <summary>
        /// Executa un snapshot
        /// </summary>
        /// <param name="folder_path">ruta física</param>
        /// <param name="name">nom identificatiu per visualització</param>
        /// <param name="snapshotID">codi únic (si s'escau)</param>
        /// <returns>retorna sempre True</returns>
        public override bool SaveSnapshot(string folder_path, string name, string snapshotID)
        {
            base.SaveSnapshot(folder_path, name, snapshotID);

            // For name "s1" the file is "s1@@" followed by the path-safe form of this instance's
            // Name and ".abb", inside folder_path.
            string file = Path.Combine(folder_path, string.Format("{0}@@{1}.abb", name, Injection.MakePathSafe(Name)));
            try
            {
                if (externalModuleInstance == null)
                {
                    Traza("No external module initialized, can not save snapshot.", LogType.Out_Error);
                    return true;
                }
                string result = externalModuleInstance.SaveSnapshot(name, snapshotID);
                // The file is written only after the driver call returns and holds just the
                // snapshotID text. If the driver throws, no file is written.
                File.WriteAllText(file, snapshotID);
                Traza("Save snapshot with return message:" + result, LogType.Out_Information);
            }
            catch (Exception ex)
            {
                Traza("External module error with save snapshot:" + ex.Message, LogType.Out_Error);
            }
            // True is returned in every path, including when no driver is loaded or the driver
            // throws.
            return true;
        }

        /// <summary>
        /// Carrega un snapshot
        /// </summary>
        /// <param name="path">ruta física del snapshot</param>
        public override void LoadSnapshot(string path)
        {
            base.LoadSnapshot(path);
            try
            {
                if (externalModuleInstance == null)
                {
                    Traza("No external module initialized, can not load snapshot.", LogType.Out_Error);
                    return;
                }
                // The path is passed to the driver unchanged.
                String result = externalModuleInstance.LoadSnapshot(path);
                Traza("Load snapshot with return message:" + result, LogType.Out_Information);
            }
            catch (Exception ex)
            {
                Traza("External module error with load snapshot:" + ex.Message, LogType.Out_Error);
            }
        }

        public override void Dispose()
        {
            // Only delegates to the base class.
            base.Dispose();
        }

        private void InitExtModule()
        {
            // The folder name is appended with no separator, so MainAppPath must already end with
            // one.
            String path = ApplicationSessionInformation.MainAppPath + "additionaldrivers";
            // If the folder is missing, this throws, and neither this method nor
            // InitialisationStarted catches it.
            var dlls = Directory.GetFiles(path);


            foreach (var dllFile in dlls)
            {
                // The comparison is case-sensitive, so a file ending in ".DLL" is skipped.
                if (new FileInfo(dllFile).Extension != ".dll")
                    continue;

                // Every .dll in the folder is loaded, even when it holds no matching driver. A file
                // that cannot be loaded is skipped.
                Assembly currentAssembly;
                Type[] currentType;
                try
                {
                    currentAssembly = Assembly.LoadFile(dllFile);
                    currentType = currentAssembly.GetExportedTypes();
                }
                catch (Exception ex)
                {
                    Traza("Skipping assembly " + dllFile + ":" + ex.Message, LogType.Out_Trace);
                    continue;
                }
                foreach (Type driverType in currentType)
                {
                    try
                    {
                        // Every exported type is instantiated with its parameterless constructor.
                        // Abstract types, interfaces and types without such a constructor throw,
                        // and the catch below moves on to the next type.
                        dynamic driverInstance = Activator.CreateInstance(driverType);
                        if (driverInstance == null)
                        {
                            continue;
                        }
                        else
                        {
                            // Types without a GetConnectionType method throw at run time and are
                            // skipped by the same catch.
                            bool exists = (string)driverInstance.GetConnectionType() == _Project.Globals.External_Module_Name;
                            if (exists)
                            {
                                // The first match wins and the return ends the scan, so later
                                // files are not even loaded. Which file comes first depends on the
                                // order Directory.GetFiles returns. If nothing matches, the field
                                // stays null and each forwarding method logs an error instead.
                                externalModuleInstance = driverInstance;
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = ex.Message;
                    }
                }
            }
        }

    }
}
