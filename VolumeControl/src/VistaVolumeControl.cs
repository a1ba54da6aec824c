/*
 * Loads a volume back end from a plugin assembly at run time and drives the master volume through
 * it, with one lock guarding each call. Initialise scans the assembly for public types that
 * implement IVistaVolume and creates and initialises them. On success it starts a 300 ms Windows
 * Forms timer that polls the master level and invokes the event delegate only when the level
 * changes. The set, step, mute and preset operations act on the Master channel only. Mute works as
 * a toggle that keeps the pre-mute level in a field. Close stops polling, detaches the resolve
 * handler and closes the back end.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.IO;   
using System.Threading;
using Timer = System.Windows.Forms.Timer;

using VistaVolumeInterface;
using EvriNo;

namespace VolumeControl
{
    public class VistaVolumeControl : IVolumeControl
    {
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the message loop of the thread that started it.
        /// </summary>
        private Timer volumeMonitorTimer;
        /// <summary>
        /// Null until Initialise finds a matching type, and set back to null by Close.
        /// </summary>
        private IVistaVolume volumeController;
        /// <summary>
        /// Invoked with DataSourceEventArgs for DataID.MASTER_VOLUME and the current level, from
        /// both the timer tick and RefreshDataSource.
        /// </summary>
        private VolumeEventDelegate volumeEventDelegate;
        /// <summary>
        /// Every method except Initialise reaches volumeController inside Monitor.TryEnter on this
        /// object with a timeout. On a timeout the method skips its work, and GetVolume then
        /// returns 0.
        /// </summary>
        private Object volumeCntrlLock = new Object();
        /// <summary>
        /// The last master level seen. The tick compares against it so that only changes raise an
        /// event.
        /// </summary>
        private int masterVolume;

        // global variables to save the volume whilst command is active / removed
        private int preMuteVolume;

        // global variable to hold whether mute was latch down or up... if down, the off command causes the on
        private bool isMuted;

        public VistaVolumeControl()
        {
        }

        /// <summary>
        /// Returns true only if a public IVistaVolume type was found and its Initialise returned 0.
        /// The timer is created only on that path, so the other members need a true result before
        /// use; Close may be called either way.
        /// </summary>
        public virtual bool Initialise(VolumeEventDelegate pVolumeEventDelegate)
        {
            // just create an instance of mastervolume, subsequent master volume handles the available wave level
            bool retVal = false;

            int i;
            String pluginFile;
            Type[] types;
            Type type;

            // Stored before the plugin is looked up, so it is set even when Initialise returns
            // false.
            volumeEventDelegate = pVolumeEventDelegate;

            // load vista plugin instance
            pluginFile = Path.GetDirectoryName(Application.ExecutablePath);
            // The plugin path is fixed relative to the executable's folder. If the file is
            // missing, nothing is loaded, no message is shown, and the result is false.
            pluginFile = pluginFile + "\\Plugins\\System\\VistaVolume.dll";

            if (File.Exists(pluginFile))
            {
                try
                {
                    // load the VistaVolumectrl dynamically when it is requested...(the plugin is late loaded)
                    AppDomain.CurrentDomain.AssemblyResolve -= MyResolveEventHandler;
                    // Removing the handler first stops repeated Initialise calls from attaching it
                    // twice. Removing a handler that is not attached has no effect.
                    AppDomain.CurrentDomain.AssemblyResolve += MyResolveEventHandler;

                    // Load Assembly at runtime
                    Assembly ass = Assembly.LoadFrom(pluginFile);
                    if (ass != null)
                    {
                        // Get all types in the Assembly
                        types = ass.GetTypes();

                        // Extract correct type
                        for (i = 0; i < types.Length; i++)
                        {
                            // The loop keeps going after a match, so with several matching types
                            // volumeController ends up holding the last one created.
                            type = types[i];
                            if (type.IsPublic)
                            {
                                if (typeof(IVistaVolume).IsAssignableFrom(type))
                                {
                                    // Create an instance of the VistaVolumectrl interface
                                    IVistaVolume vistaCtrl = Activator.CreateInstance(type) as IVistaVolume;
                                    // Assigned before the back end's Initialise result is checked.
                                    // An instance that fails to initialise is still held, and
                                    // Close will call its Close.
                                    volumeController = vistaCtrl;

                                    // create a timer for the periodic check for vista updates
                                    if (vistaCtrl.Initialise() == 0)
                                    {
                                        // detect the master volume at start up
                                        masterVolume = volumeController.GetMasterVolume();

                                        // create for locking volume control from multiple simultaneous access 
                                        volumeCntrlLock = new Object();

                                        // mute control
                                        isMuted = false;
                                        // Starting unmuted with a saved level of 0 means the first
                                        // MuteVolume call takes the muting branch.
                                        preMuteVolume = 0;


                                        // monitor the volume for change...but do not generate volumeEvent
                                        volumeMonitorTimer = new Timer();

                                        // timer fires every 300ms
                                        volumeMonitorTimer.Interval = 300;
                                        volumeMonitorTimer.Tick += new EventHandler(volumeMonitorTimer_Tick);
                                        // Polling starts only after a successful back end
                                        // initialise. The first tick compares against the level
                                        // read just above, so the start-up level is not reported
                                        // as a change.
                                        volumeMonitorTimer.Start();

                                        // Set only on this success branch; every other path leaves
                                        // it false.
                                        retVal = true;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception pException)
                {
                    // Any exception while loading, scanning types, creating the instance or
                    // initialising the back end shows its message in a box and makes the result
                    // false.
                    MessageBox.Show("Vista volume - " + pException.Message);
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Runs when the runtime cannot resolve an assembly. The name check is a substring match,
        /// so any requested name that contains VistaVolume, including longer names, gets
        /// VistaVolume.dll from the plugins folder. Every other name gets null, and normal
        /// resolution failure follows.
        /// </summary>
        private Assembly MyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            Assembly ret = null;

            String name = "VistaVolume";

            // Checking for a partial match here.  
            if (args.Name.IndexOf(name) != -1)
            {
                String pluginFile = Path.GetDirectoryName(Application.ExecutablePath);
                pluginFile = pluginFile + "\\Plugins\\System\\";
                String dll = "VistaVolume.dll";

                // load assembly internal to vectir
                ret = Assembly.LoadFrom(pluginFile + dll);
            }

            return ret;
        }

        #region IVolumeControl Members

        /// <summary>
        /// Does nothing for non-Master channels, for levels outside 0–100 (for example 150 or -1),
        /// or when the lock is not free within 200 ms.
        /// </summary>
        public virtual void PreSetVolume(VolumeChannel channel, int volume)
        {
            if (Monitor.TryEnter(volumeCntrlLock, 200))
            {
                if (channel == VolumeChannel.Master)
                {
                    if (volume >= 0 && volume <= 100)
                    {
                        volumeController.SetMasterVolume(volume);
                    }
                }
                Monitor.Exit(volumeCntrlLock);
            }
        }

        /// <summary>
        /// Uses only the first payload entry's IntegerData; a null or empty payload does nothing.
        /// Range checking is left to PreSetVolume.
        /// </summary>
        public virtual void PreSetVolumeCommand(VolumeChannel channel, List<CommandPayload> payload)
        {
             if (payload != null)
            {
                if (payload.Count >= 1)
                {
                    PreSetVolume(channel, payload[0].IntegerData);
                }
            }
        }

        /// <summary>
        /// Adds the step to the current level and caps the result at the top: 98 + 4 gives 100.
        /// </summary>
        public virtual void AdjustVolumeUp(VolumeChannel channel, int stepSize)
        {
            if (Monitor.TryEnter(volumeCntrlLock, 200))
            {
                if (channel == VolumeChannel.Master)
                {
                    int vol = volumeController.GetMasterVolume() + stepSize;
                    if (vol > 100) vol = 100;
                    volumeController.SetMasterVolume(vol);
                }
                Monitor.Exit(volumeCntrlLock);
            }
        }

        /// <summary>
        /// Subtracts the step and floors the result at 0: 3 - 4 gives -1, which becomes 0.
        /// </summary>
        public virtual void AdjustVolumeDown(VolumeChannel channel, int stepSize)
        {
            if (Monitor.TryEnter(volumeCntrlLock, 200))
            {
                if (channel == VolumeChannel.Master)
                {
                    int vol = volumeController.GetMasterVolume() - stepSize;
                    if (vol < 0) vol = 0;
                    volumeController.SetMasterVolume(vol);
                }
                Monitor.Exit(volumeCntrlLock);
            }
        }

        /// <summary>
        /// Returns the master level clamped to 0–100. Any other channel, or a lock wait that times
        /// out, gives 0.
        /// </summary>
        public virtual int GetVolume(VolumeChannel channel)
        {
            int vol = 0;

            if (channel == VolumeChannel.Master)
            {
                if (Monitor.TryEnter(volumeCntrlLock, 200))
                {
                    vol = volumeController.GetMasterVolume();
                    if (vol < 0) vol = 0;
                    else if (vol > 100) vol = 100;
                    Monitor.Exit(volumeCntrlLock);
                }
            }

            return vol;
        }

        /// <summary>
        /// Shows the preset dialog, seeded from the first payload entry of an existing command if
        /// it has one. On confirm it returns a new command with one payload entry holding the
        /// chosen level and a name such as "Master Preset - 40%". Otherwise it returns null. The
        /// title and name use Master whatever channel is passed, and CommandUpdated is set only
        /// when an existing command was edited.
        /// </summary>
        public virtual ExtendedCommand GetPresetVolumeCommand(VolumeChannel channel, ExtendedCommand existingCommand)
        {
            ExtendedCommand cmd = null;

            Vectir.ControlLib.Controls.PresetVolumeDialog cmdDlg = new Vectir.ControlLib.Controls.PresetVolumeDialog();

            string channelName;
            channelName = "Master";

            cmdDlg.Title = channelName + " Preset Volume";

            if (existingCommand != null)
            {
                if (existingCommand.Payload != null)
                {
                    if (existingCommand.Payload.Count >= 1)
                    {
                        cmdDlg.Volume = existingCommand.Payload[0].IntegerData;
                    }
                }
            }

            if (cmdDlg.ShowDialog() == true)
            {
                cmd = new ExtendedCommand();

                List<CommandPayload> cmdPayloads = new List<CommandPayload>(2);
                CommandPayload cmdPayload;

                cmdPayload = new CommandPayload();
                cmdPayload.IntegerData = cmdDlg.Volume;
                // Index 0 is the slot that PreSetVolumeCommand reads the level from.
                cmdPayloads.Insert(0, cmdPayload);

                cmd.Payload = cmdPayloads;

                // cmd requires a name
                cmd.Name = channelName + " Preset - " + cmdDlg.Volume.ToString() + "%";

                if (existingCommand != null)
                {
                    cmd.CommandUpdated = true;
                }
            }
            return cmd;
        }

        /// <summary>
        /// Works as a toggle that ignores the channel argument and acts on master. The first call
        /// saves the current level, for example 35, and sets 0; the next call restores 35.
        /// </summary>
        public virtual void MuteVolume(VolumeChannel channel)
        {

            if (isMuted == true)
            {
                isMuted = false;
                PreSetVolume(VolumeChannel.Master, preMuteVolume);

            }
            else
            {
                preMuteVolume = GetVolume(VolumeChannel.Master);
                PreSetVolume(VolumeChannel.Master, 0);

                isMuted = true;
            }
        }

        /// <summary>
        /// Stops polling first, then detaches the resolve handler, then closes and drops the back
        /// end under the lock. Each step checks for null, so Close can follow a failed Initialise.
        /// If the lock is not free within 200 ms, the back end is left open.
        /// </summary>
        public virtual void Close()
        {
            Timer pTimer = this.volumeMonitorTimer;
            if (pTimer != null)
            {
                pTimer.Stop();
                this.volumeMonitorTimer = null;
            }
            AppDomain.CurrentDomain.AssemblyResolve -= MyResolveEventHandler;

            if (System.Threading.Monitor.TryEnter(volumeCntrlLock, 200))
            {
                IVistaVolume ctrl = volumeController;
                if (ctrl != null)
                {
                    ctrl.Close();
                    volumeController = null;
                }

                Monitor.Exit(volumeCntrlLock);
            }
        }

        #endregion

        /// <summary>
        /// Forces an event with the current master level even when it has not changed. It also
        /// updates masterVolume so the next tick does not report the same level again. Other IDs
        /// are ignored.
        /// </summary>
        public virtual void RefreshDataSource(int dataID)
        {
            if (dataID == DataID.MASTER_VOLUME)
            {
                if (Monitor.TryEnter(volumeCntrlLock, 200))
                {
                    masterVolume = volumeController.GetMasterVolume();
                    DataSourceEventArgs e = new DataSourceEventArgs(DataID.MASTER_VOLUME, volumeController.GetMasterVolume());
                    volumeEventDelegate(e);
                    Monitor.Exit(volumeCntrlLock);
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Waits only 100 ms for the lock, so a busy lock skips this poll and the next tick tries
        /// again. Example: the level moves from 40 to 44, one event carrying 44 is raised, and
        /// masterVolume becomes 44.
        /// </summary>
        private void volumeMonitorTimer_Tick(object obj, EventArgs eventArgs)
        {
            if (Monitor.TryEnter(volumeCntrlLock, 100))
            {
                // monitor changes to volume....this generates volume events for data sources only, if there has been a change
                int newVol = volumeController.GetMasterVolume();
                if (newVol != masterVolume)
                {
                    masterVolume = newVol;
                    DataSourceEventArgs e = new DataSourceEventArgs(DataID.MASTER_VOLUME, newVol);
                    volumeEventDelegate(e);
                }

                Monitor.Exit(volumeCntrlLock);
            }
        }

        #endregion
    }
}
