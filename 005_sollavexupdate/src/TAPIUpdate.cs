/*
 * Updates a Windows TAPI service provider (.tsp) and its client DLL from an unpacked update
 * folder, choosing the x86 or x64 subfolder by the current process's pointer size.
 * HandleTapiUpdate removes a legacy driver, unregisters the installed one and backs it up to a
 * rollback folder and a temp copy. It then copies and registers the new driver through Registrar
 * and replaces the client DLL. If any step throws, it uses the temp copy to restore the old
 * driver. Registrar loads a module and calls its DllRegisterServer or DllUnregisterServer export.
 * The public RollBackTapi later restores both files from the rollback folder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Threading;
using sollavex.sip;

namespace sollavex.update
{
    static class TAPIUpdate
    {
        /// <summary>
        /// Outcome of an unregister or install step; ErrFileCopy marks a copy that failed before
        /// any registration was tried, which the private RollBackTapi uses to decide what to undo.
        /// </summary>
        public enum RegStat
        {
            UnIdentified = 0,
            Succes = 1,
            Fail = 2,
            ErrFileCopy = 3
        }

        /// <summary>
        /// Returns true when the bitness subfolder holds no .tsp file, or when the driver is
        /// installed and the client replaced; returns false when the folder cannot be listed or any
        /// later step throws. On each of these return paths srcdir is deleted.
        /// </summary>
        internal static bool HandleTapiUpdate(string clientDir, string srcdir, string tapiRollBackPath)
        {
            string tapiTempPath, bitVersionString;

            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so this reflects the
            // process bitness, not the operating system's.
            if (IntPtr.Size == 4)
            {
                bitVersionString = "x86";
                Log.I("Install 32 bit version of the TAPI server");
            }
            else
            {
                bitVersionString = "x64";
                Log.I("Install 64 bit version of the TAPI server");
            }
            tapiTempPath = Path.Combine(srcdir, bitVersionString);
            String[] files = null;
            try
            {
                // A missing x86/x64 subfolder makes GetFiles throw, which ends the update with
                // false; only the first match, files[0], is used below.
                files = Directory.GetFiles(tapiTempPath, "*.tsp");
            }
            catch (Exception exp)
            {
                Log.E("Error when searching for the TAPI driver: " + exp.Message + " Stack Trace: " + exp.StackTrace);
                DeleteTmpTapiDir(srcdir);
                return false;
            }
            

            string tapiCpyPath = string.Empty;
            string tapiPath = string.Empty;
            TAPIUpdate.RegStat regStat = RegStat.UnIdentified;
            TAPIUpdate.RegStat unReg = RegStat.UnIdentified;

            if (files.Length > 0)
            {
                try
                {

                    // The legacy driver has a fixed name per bitness and is removed whatever its
                    // unregistration returns.
                    string oldTapiName = Path.Combine(System.Environment.SystemDirectory, string.Format("3CXPSTAPI_{0}.tsp", bitVersionString));
                    if (File.Exists(oldTapiName))
                    {
                        Log.I("Start Uninstalling the old Tapi Driver");
                        UnregisterTAPI(oldTapiName);
                        SilentDelFile(oldTapiName);
                        Log.I("Finished Old Tapi unregistration");
                    }
                    else
                    {
                        Log.I("Old tapi is not registered");
                    }

                    // The system path takes the new driver's file name, so an installed driver of
                    // the same name is the one replaced.
                    tapiPath = Path.Combine(System.Environment.SystemDirectory, Path.GetFileName(files[0]));

                    Log.I("Uninstall the old Tapi Driver");

                    // unReg is kept for rollback; when no file exists at tapiPath, Registrar's
                    // constructor throws inside UnregisterTAPI and this records Fail.
                    unReg = UnregisterTAPI(tapiPath);
                    if (File.Exists(tapiPath))
                    {
                        // tapiCpyPath is only set when a driver is already installed; while it
                        // stays empty, no in-process rollback is attempted.
                        tapiCpyPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(tapiPath));
                        Log.I(string.Format("Copy the old TAPI to temp path for rollback procedure: {0}", tapiCpyPath));
                        //copy the old tapi to temp path

                        try
                        {
                            // The driver backup goes into a bitness subfolder, which is where the
                            // public RollBackTapi looks for it.
                            string currentRollbackPath = Path.Combine(tapiRollBackPath, bitVersionString);
                            AssistantUpdater.CheckAndCrDir(currentRollbackPath);
                            File.Copy(tapiPath, Path.Combine(currentRollbackPath, Path.GetFileName(tapiPath)), true);
                            File.Copy(tapiPath, tapiCpyPath, true);
                        }
                        catch (Exception exp)
                        {
                            Log.E("The following error appeared while copying the old TAPI file to temp: " + exp.Message + " Stack Trace: " + exp.StackTrace);
                            Log.I("Creation of the rollback path failed");
                            // Clearing the path disables the rollback in the catch below, since
                            // there is no copy to restore from.
                            tapiCpyPath = string.Empty;
                        }
                    }

                    //install the new tapi

                        Log.I("Install the new TAPI");
                        // A non-success status is turned into an exception so the catch handles
                        // rollback; if InstallTapi itself throws, regStat stays UnIdentified.
                        regStat = InstallTapi(files[0], tapiPath);
                        if (regStat != RegStat.Succes)
                            throw new Exception("TAPI could not be installed");

                        // Runs only after the driver is registered; an exception here also reaches
                        // the catch that rolls back the driver.
                        ReplaceTapiClient(srcdir, clientDir, tapiRollBackPath);
                }
                catch (Exception exp)
                {
                    Log.E("The Tapi could not be installed because of the following error: " + exp.Message + " Stack Trace: " + exp.StackTrace);

                    if (tapiCpyPath != string.Empty)
                    {
                        Log.I("Start the TAPI roll back procedure");
                        RollBackTapi(tapiCpyPath, tapiPath, unReg, regStat);
                    }

                    return false;
                }
                finally
                {
                    // File.Exists returns false for an empty string, so nothing is deleted when no
                    // temp copy was made.
                    if (File.Exists(tapiCpyPath))
                        SilentDelFile(tapiCpyPath);

                    if (File.Exists(files[0]))
                        SilentDelFile(files[0]);

                    DeleteTmpTapiDir(srcdir);
                }
            }
            else
            {
                DeleteTmpTapiDir(srcdir);
            }

            return true;
        }

        /// <summary>
        /// Retries deleting srcdir for about 10 seconds, sleeping one second after each failed
        /// attempt, so if every attempt fails quickly roughly ten attempts run. It never throws:
        /// the last error is only logged.
        /// </summary>
        private static void DeleteTmpTapiDir(string srcdir)
        {
            
            Stopwatch timer = null;
            try
            {
                timer = new Stopwatch();
                timer.Reset();
                timer.Start();
                Exception dirDelException = null;

                // The time is checked before each attempt, so an attempt that starts just before
                // 10 seconds still runs.
                while (timer.ElapsedMilliseconds < 10000)
                {
                    try
                    {
                         // A folder that is already gone counts as a successful delete.
                         if( Directory.Exists(srcdir))
                            Directory.Delete(srcdir, true);

                        Log.I("Tapi folder deleted successfully");
                        dirDelException = null;
                        break;
                    }
                    catch (Exception exp)
                    {
                        dirDelException = exp;
                        Thread.Sleep(1000);
                        System.Threading.Thread.Sleep(0);
                    }
                }

                // Rethrown only so the outer catch logs it.
                if (dirDelException != null)
                    throw dirDelException;
            }
            catch (Exception exp)
            {
                Log.E("Error while deleting the temp TAPI driver: " + exp.Message + " Stack Trace: " + exp.StackTrace);
            }
            finally
            {
                if (timer != null)
                    timer.Stop();
            }
            
            
        }

        /// <summary>
        /// Only an HRESULT of 0 counts as success; a non-zero result, a file that cannot be loaded
        /// or a missing export all give Fail, because the catch swallows every exception.
        /// </summary>
        private static RegStat UnregisterTAPI(string filePath)
        {

            try
            {
                using (Registrar registrar = new Registrar(filePath))
                {
                    int hResult = registrar.UnRegisterComDLL();
                    if (hResult != 0)
                    {
                        Log.E("The following error appeared while unregistering the TAPI: " + hResult.ToString());
                        Log.I("Unregistration of the old TAPI failed");
                        return TAPIUpdate.RegStat.Fail;
                    }
                }
            }
            catch
            {
                Log.I("Unregistration of the old TAPI failed");
                return TAPIUpdate.RegStat.Fail;
            }
            return TAPIUpdate.RegStat.Succes;
        }

        /// <summary>
        /// A failed copy returns ErrFileCopy without registering, and a non-zero HRESULT returns
        /// Fail. Exceptions from Registrar, such as a load failure or a missing export, are not
        /// caught here and reach the caller.
        /// </summary>
        private static RegStat InstallTapi(string tapiPath, string sysTapiPath)
        {

            try
            {
                Log.I("Copy TAPI tsp to system32");
                File.Copy(tapiPath, sysTapiPath, true);
            }
            catch
            {
                Log.I("The TAPI driver tsp could not be copied");
                return RegStat.ErrFileCopy;
            }


            using (Registrar registrar = new Registrar(sysTapiPath))
            {
                Log.I("Register the TAPI server");

                int hResult = registrar.RegisterComDLL();
                if (hResult != 0)
                {
                    Log.E("The following error appeared while registering the TAPI: " + hResult.ToString());
                    Log.I("TAPI registration failed");
                    return RegStat.Fail;
                }
            }

            Log.I("TAPI registered successfuly");
            return RegStat.Succes;
        }

        /// <summary>
        /// Any delete error is ignored.
        /// </summary>
        private static void SilentDelFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Backs up the installed client DLL into the root of rollbackPath, not the bitness
        /// subfolder, then overwrites it with the first .dll from srcdir. A failure of the final
        /// copy propagates to the caller.
        /// </summary>
        private static void ReplaceTapiClient(string srcdir, string clientDir, string rollbackPath)
        {

            string[] files = Directory.GetFiles(srcdir, "*.dll");
            if (files.Length > 0)
            {
                Log.I("Updating the TAPI client" );

                AssistantUpdater.CheckAndCrDir(rollbackPath);

                string installedDll = Path.Combine(clientDir, Path.GetFileName(files[0]));
                try {
                    // Copying without overwrite throws when a backup already exists, so an earlier
                    // backup is kept; a missing installed DLL is ignored the same way.
                    File.Copy(installedDll, Path.Combine(rollbackPath, Path.GetFileName(installedDll)));
                } catch {
                }

                // Overwrites the installed DLL; an exception here propagates to HandleTapiUpdate.
                File.Copy(files[0], installedDll, true);
                Log.I("TAPI client updated successfully");

                SilentDelFile(files[0]);
            }
        }

        /// <summary>
        /// Chooses the undo steps from both statuses. Unregister Fail with ErrFileCopy means the
        /// system file was never touched, so nothing is done. Fail with Fail copies the old file
        /// back without registering it. Any other pair unregisters the file at tapiPath and
        /// reinstalls and registers the old copy, for example Succes with Fail.
        /// </summary>
        private static void RollBackTapi(string oldTapiPath, string tapiPath, RegStat unRegStat, RegStat regStat)
        {
            Log.I("Start rollBacking the tapi update");
            if (unRegStat == RegStat.Fail && regStat == RegStat.ErrFileCopy) {
                Log.I("TAPI rollback successfully");
                return;
            }

                 
            // Skipped only when both steps failed.
            if(unRegStat != RegStat.Fail || regStat != RegStat.Fail)
                UnregisterTAPI(tapiPath);
            
            
            RegStat rollbackState = RegStat.UnIdentified;

            try
            {
                // This branch returns before the final log lines.
                if (unRegStat == RegStat.Fail && regStat == RegStat.Fail)
                {
                    File.Copy(oldTapiPath, tapiPath, true);
                    return;
                }
                rollbackState = InstallTapi(oldTapiPath, tapiPath);
            }
            catch(Exception exp)
            {
                Log.E(string.Format("TAPI rollBack procedure failed. Please contact the brivolia Support. Err: {0} \r\n Stack Trace: {1}", exp.Message, exp.StackTrace));
            }

            // rollbackState stays UnIdentified when InstallTapi threw, so that case also counts as
            // a failure.
            if (rollbackState != RegStat.Succes)
            {
                Log.E("TAPI rollBack procedure failed. Please contact the brivolia Support");
            }

            Log.I("TAPI rollbacked successfully");
        }

        /// <summary>
        /// Restores the driver from the bitness subfolder and the client DLL from the root of
        /// rollBackPath, the places HandleTapiUpdate and ReplaceTapiClient back them up to. error
        /// is written only when a driver is reinstalled or an exception occurs; otherwise the
        /// caller's value is kept.
        /// </summary>
        public static void RollBackTapi(string rollBackPath, string clientDir, ref bool error)
        {            
            Log.I("Start main rollBack on tapi");
            try
            {
                string bitVersionString;
                if (IntPtr.Size == 4)
                    bitVersionString = "x86";
                else
                    bitVersionString = "x64";

                // With no old driver the bitness folder was never made; the client DLL is still restored.
                string driverDir = Path.Combine(rollBackPath, bitVersionString);
                string[] tapiFile = Directory.Exists(driverDir) ? Directory.GetFiles(driverDir, "*.tsp") : new string[0];

                // Only the first backed-up driver is restored.
                if (tapiFile.Length > 0)
                {
                    string sysTapiPath = Path.Combine(System.Environment.SystemDirectory, Path.GetFileName(tapiFile[0]));

                    // The current system driver is unregistered and deleted first; failures in
                    // both steps are ignored.
                    UnregisterTAPI(sysTapiPath);
                    SilentDelFile(sysTapiPath);
                    error = !(InstallTapi(tapiFile[0], sysTapiPath) == RegStat.Succes);
                }

                // GetFiles searches only the top directory, so this finds the DLL in the root and
                // not the driver folder.
                tapiFile = Directory.GetFiles(rollBackPath, "*.dll");
                if (tapiFile.Length > 0)
                {
                      File.Copy(tapiFile[0], Path.Combine(clientDir,Path.GetFileName(tapiFile[0])), true);
                }
            }
            catch (Exception exp)
            {
                Log.E("The following error appeared while rolling back the TAPI: " + exp.Message + " Stack Trace: " + exp.StackTrace);
                Log.E("Tapi rollback failed");
                error = true;
            }
        }

        /// <summary>
        /// Holds a loaded module handle for one file. The constructor loads it and Dispose frees
        /// it, so callers wrap it in using. Both public calls return the export's HRESULT
        /// unchanged.
        /// </summary>
        public class Registrar : IDisposable
        {

            /// <summary>
            /// Non-zero while the module is loaded; Dispose sets it to zero, so a second Dispose
            /// does nothing.
            /// </summary>
            private IntPtr hLib;

            /// <summary>
            /// GetProcAddress exists only in an ANSI form, hence ExactSpelling with CharSet.Ansi.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
            internal static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

            [DllImport("Kernel32.dll", SetLastError = true)]
            internal static extern IntPtr LoadLibrary(string lpFileName);

            [DllImport("Kernel32.dll", SetLastError = true)]
            internal static extern bool FreeLibrary(IntPtr hModule);

            public Registrar(string filePath)
            {
                // Loading runs the module's initialization code; a failure throws a Win32Exception
                // carrying the last Win32 error.
                hLib = LoadLibrary(filePath);
                if (IntPtr.Zero == hLib)
                {
                    int lastError = Marshal.GetLastWin32Error();
                    throw new System.ComponentModel.Win32Exception(lastError, "Failed to load library.");
                }
    
            }

            /// <summary>
            /// Matches the self-registration exports: stdcall, no arguments and an HRESULT returned
            /// as int.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            internal delegate int PointerToMethodInvoker();

            public int RegisterComDLL()
            {
                return CallPointerMethod("DllRegisterServer");
            }

            public int UnRegisterComDLL()
            {
                return CallPointerMethod("DllUnregisterServer");
            }

            /// <summary>
            /// Throws a Win32Exception when the export is missing; UnregisterTAPI catches it, but
            /// InstallTapi lets it propagate.
            /// </summary>
            private int CallPointerMethod(string methodName)
            {
                // Find out where the entry point is located in the file.
                IntPtr addr = GetProcAddress(hLib, methodName);
                if (IntPtr.Zero == addr)
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                // Get a pointer to the method that can be called.
                PointerToMethodInvoker pointerToMethod = (PointerToMethodInvoker)Marshal.GetDelegateForFunctionPointer(addr, typeof(PointerToMethodInvoker));

                // Invoke the method.
                return pointerToMethod();
            }

            /// <summary>
            /// The handle is freed only once; the result of FreeLibrary is not checked.
            /// </summary>
            public void Dispose()
            {

                if (IntPtr.Zero != hLib)
                {
                    FreeLibrary(hLib);
                    hLib = IntPtr.Zero;
                }

            }
        }
    }
}
