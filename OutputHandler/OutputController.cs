/*
 * Builds DMX lighting frames from the shop's schedule and sends them out, while a second loop
 * syncs QR sensor sales with a database. Init starts two background threads. Outputter builds one
 * frame per universe about every 31 ms with OutputGenerator and sends the frames over ACN;
 * universe 1 also goes to the first FTDI outputter. DBSyncronizer runs at about 10 Hz, pushing
 * sensors and sales objects to the database and activating the sales objects it reports as checked
 * in. OutputGenerator picks the active DaySplit through GetTimePeriod, GetDaySplit and
 * CheckIfGrouped, interpolates each device's DMX steps, lets SensorGenerator overlay QR and
 * proximity effects, and cross-fades from the previous day when the day changes. The threads share
 * state through the Settings singleton and through model objects such as QRSalesObject, whose
 * Activated and StartTime values the sync thread sets and the generator then reads and updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Model;

using ACNHandler;
using System.Runtime.CompilerServices;
using LogHandler;
using System.Threading;
using System.Collections.ObjectModel;
using FTDIHandler;
using FTDIHandler.Outputter;
using DBHandler;
using System.Timers;

namespace OutputHandler {
    /// <summary>
    /// Singleton: the constructor is private, so the only way to get an instance is through
    /// Instance.
    /// </summary>
    public sealed class OutputController {

        /// <summary>
        /// The Instance object of the OutputController class
        /// </summary>
        private static volatile OutputController instance = null;
        /// <summary>
        /// The threadlock Object
        /// </summary>
        private static object lockInstance = new object();

        /// <summary>
        /// Replaced by a new, started stopwatch each time a day change begins a cross-fade. Its
        /// elapsed seconds move the old day's animation forward during the fade.
        /// </summary>
        private Stopwatch fadeWatch;
        /// <summary>
        /// Times each pass of the output loop so a frame goes out roughly every 31 ms.
        /// </summary>
        private Stopwatch outputWatch;


        /// <summary>
        /// Runs Outputter; Init creates and starts it.
        /// </summary>
        private Thread outputThread;
        /// <summary>
        /// Runs DBSyncronizer; Init starts it right after the output thread.
        /// </summary>
        private Thread dbSyncThread;

        /// <summary>
        /// Assigned at the start of Outputter. Frames are sent through its BeginInvoke, so ACN
        /// sending runs apart from the loop that builds the next frame.
        /// </summary>
        private OutputDelegate outputDel;

        /// <summary>
        /// Property to get the instance of the OutputController class. 
        /// </summary>
        public static OutputController Instance {
            // Double-checked locking: the second null test inside the lock stops two threads that
            // both saw null from creating two controllers. The volatile field makes the finished
            // instance visible to other threads.
            get {
                if (instance == null) {
                    lock (lockInstance) {
                        if (instance == null) {
                            instance = new OutputController();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// helper Setting obj for accessing shtuff
        /// </summary>
        public Model.Settings CurSettings { get { return Model.Settings.Instance; } }
        /// <summary>
        /// Helper Shop obj for accessing shtuff
        /// </summary>
        public Shop CurShop { get { return Model.Settings.Instance.CurrentShop; } }

        /// <summary>
        /// private constructor for the OutputController singleton.
        /// </summary>
        private OutputController() {
            // Reads the proximity controller singleton so it exists from the start;
            // SensorGenerator later looks up proximity devices through it by serial.
            var proxController = ProximityHandler.ProxController.Instance;
              }

        /// <summary>
        /// public method for starting the threaded output handling
        /// </summary>
        public void Init() {
            // Returns early when the output thread is already alive, so a repeated call does not
            // start a second output loop.
            if (outputThread != null && outputThread.IsAlive) return;

            outputThread = new Thread(Outputter);
            // Background threads do not keep the process alive; both loops run forever and have no
            // stop signal.
            outputThread.IsBackground = true;
            outputThread.Priority = ThreadPriority.BelowNormal;
            outputThread.Start();
            dbSyncThread = new Thread(DBSyncronizer);
            dbSyncThread.IsBackground = true;
            dbSyncThread.Priority = ThreadPriority.BelowNormal;
            dbSyncThread.Start();
            
        }
        /// <summary>
        /// Signature used to run OutputDel asynchronously with one batch of frames.
        /// </summary>
        private delegate void OutputDelegate(List<OutputStruct> outputs);
        /// <summary>
        /// Pairs a universe number with the frame built for it, so one asynchronous call can send
        /// every universe of a pass.
        /// </summary>
        public struct OutputStruct
        {
            public byte Universe { get; set; }
            public byte[] output { get; set; }
        }
        /// <summary>
        /// The delegate method for initialising the output method 
        /// </summary>
        private void OutputDel(List<OutputStruct> outputs) {

            // Each send has its own try, so a failure on one universe is logged and the remaining
            // universes are still sent.
            foreach (OutputStruct outp in outputs)
            {
                try
                {
                    ACN.Instance.SendACN(outp.output, outp.Universe);
                }
                catch (Exception e)
                {
                    ErrorLog.Instance.Log("OutputController ACNSender: " + e);
                }
            }
            
        }

        /// <summary>
        /// Threaded method for sending ACN packets to listening DMX receivers
        /// </summary>
        private void Outputter() {
            // Must be set before the loop's first BeginInvoke call.
            outputDel = OutputDel;

            outputWatch = new Stopwatch();
            outputWatch.Start();
            while (true) {
                // Text dumps of each frame, written to Trace after the pacing wait.
                List<string> outputs = new List<string>();
                List<OutputStruct> outputstructs = new List<OutputStruct>();
                try {
                    // Frames are built only for universes that have at least one RGB or White
                    // device, and each universe appears only once.
                    var uniList = CurShop.DeviceCollection.Where(d => d.Type == DeviceType.RGB || d.Type == DeviceType.White).Select(s => s.Universe).Distinct();
                    foreach (byte uni in uniList) {
                        // May be an empty array when the universe has no addressed devices or
                        // frame building failed early.
                        byte[] output = OutputGenerator(uni);
                        outputstructs.Add(new OutputStruct() { Universe = uni, output = output });

                        // Universe 1 is also sent straight to the first FTDI outputter. The lock
                        // on the shared outputter list stops FTDIController from changing the list
                        // during the read; if no outputter exists, nothing is sent this way.
                        if (uni == 1)
                        {
                            FTDIOutputter ftdiOut;
                            lock (FTDIController.Instance.FTDIOutputters)
                                ftdiOut = FTDIController.Instance.FTDIOutputters.FirstOrDefault();
                            if (ftdiOut != null)
                            {
                                ftdiOut.SendPackage(output);
                            }
                        }
                        // Example of the resulting text for a three-byte frame: "u:1 - 0:0 1:255
                        // 2:128 ".
                        string outputStr = "u:" + uni + " - ";
                        for (int i = 0; i < output.Length; i++) {
                            outputStr +=  i + ":" + output[i].ToString() + " ";
                        }
                        outputs.Add(outputStr);
                        
                    }
                }
                catch (Exception e) {
                    // An exception anywhere in the pass is logged; the structs built before it are
                    // still sent below.
                    ErrorLog.Instance.Log("Outputter" + e);
                }
                // Waits in 1 ms sleeps until 31 ms have passed since the last restart. Building
                // the frames counts toward the 31 ms, so the pass rate stays near 32 frames per
                // second unless building alone takes longer.
                while (outputWatch.Elapsed.TotalMilliseconds < 31) {
                    Thread.Sleep(1);
                }
                foreach (var outp in outputs) {
                    System.Diagnostics.Trace.WriteLine(outp);
                }
                System.Diagnostics.Trace.WriteLine("");
                // Sends the batch on a pool thread; EndInvoke is passed as the completion
                // callback.
                outputDel.BeginInvoke(outputstructs, outputDel.EndInvoke, null); // send acn
                // Restarted after the batch is dispatched, so the next 31 ms window covers the
                // next pass's building and waiting.
                outputWatch.Restart();
            }
        }
        /// <summary>
        /// Seconds into the current day split, from ElapsedDaySplitSeconds. It is kept between
        /// calls so the old value can be saved when a fade starts.
        /// </summary>
        private double effectTimer;
        /// <summary>
        /// Copy of effectTimer taken when a fade starts. The old day's animation continues from
        /// this point.
        /// </summary>
        private double fadeEffectTimer;
        /// <summary>
        /// Method for generating the packages to be outputted
        /// </summary>
        /// <returns>byte array containing light data for the current time and day in the given universe</returns>
        private byte[] OutputGenerator(byte universe) {
            // Returned unchanged if the shop has no devices or an exception is thrown before the
            // real frame is allocated.
            byte[] output = new byte[0];
            // The active DaySplit, replaced by its DayGroup when it is linked to one.
            iDay day = CheckIfGrouped(GetTimePeriod());

            if (CurShop.DeviceCollection.Count > 0) {
                try {
                    // Only lights in this universe with a DMX address above zero take part, so
                    // frame index 0 is never a device's start address.
                    var devs = (CurShop.DeviceCollection.Where(d => (d.Type == DeviceType.White || d.Type == DeviceType.RGB) && d.Universe == universe && d.DmxAddress > 0));
                    // Every early return still records the day as LastDay, so a later call does
                    // not see a day change that never produced a frame.
                    if (devs.Count() == 0) {
                        CurSettings.LastDay = day;
                        return output;
                    }

                    // Picks the device with the highest DmxAddress. Aggregate on a non-empty
                    // sequence never starts from null, so the null check below does not trigger
                    // here.
                    var maxDev = devs.Aggregate((curmax, d) => (curmax == null || (d.DmxAddress > curmax.DmxAddress) ? d : curmax));
                    if (maxDev == null) {
                        CurSettings.LastDay = day;
                        return output;
                    }
                    // The frame ends at the last channel of the highest device. For example,
                    // address 10 with 3 channels gives 13 bytes (indexes 0 to 12), and that device
                    // writes bytes 10, 11 and 12.
                    output = new byte[maxDev.DmxAddress + maxDev.Channels];

                    // With output disabled, a full-length frame of zeros is returned, so the
                    // receivers go dark instead of receiving nothing.
                    if (!CurSettings.OutputEnabled) {
                        CurSettings.LastDay = day;
                        return output;
                    }

                    #region generation

                    // A different day ID than in the last call starts a cross-fade. On the first
                    // call LastDay is null, so no fade starts.
                    if (CurSettings.LastDay != null && day.ID != CurSettings.LastDay.ID) {
                        // Turns off the new day's local light outputs when the change happens, so
                        // its scheduled Outputs apply.
                        foreach (LocalLightOutput lightOut in day.LocalOutputs) {
                            lightOut.Enabled = false;
                        }
                        CurSettings.Fader.Fading = true;
                        CurSettings.Fader.FadeStartTime = DateTime.Now;
                        CurSettings.Fader.FadeFromDay = CurSettings.LastDay;
                        fadeWatch = new Stopwatch();
                        fadeWatch.Start();
                        // Saves where the old day's animation was before effectTimer moves on to
                        // the new split.
                        fadeEffectTimer = effectTimer;
                    }
                    effectTimer = ElapsedDaySplitSeconds();
                    // Identifying and disabled devices are skipped here because the blink and zero
                    // passes below set them.
                    foreach (var device in devs.Where(d => d.Identifying == false && d.Enabled)) {
                        // An enabled local output for the device takes priority; the continue
                        // below skips its scheduled output.
                        if (day.LocalOutputs.Count(o => o.DeviceRef.Equals(device.ID) && o.Enabled) > 0) {
                            LocalLightOutput outp = day.LocalOutputs.FirstOrDefault(o => o.DeviceRef.Equals(device.ID) && o.Enabled);

                            // Gives the step position. Example: CycleTime 10 s with 4 steps is 2.5
                            // s per step; at effectTimer 26, 26 / 2.5 = 10.4, and 10.4 % 4 = 2.4,
                            // which means step 2 blending 40 % toward step 3. A CycleTime of 0 or
                            // less counts as 1 s.
                            double localDmxIterator = (effectTimer / ((outp.CycleTime > 0 ? outp.CycleTime : 1) / outp.DMX.Count)) % outp.DMX.Count;
                            DMXOutput localCurrentDmx = outp.DMX[(int) localDmxIterator];
                            // After the last step the next step wraps to step 0, so the cycle
                            // loops back smoothly.
                            DMXOutput localNextDmx = outp.DMX[(int)localDmxIterator + 1 < outp.DMX.Count ? (int)localDmxIterator + 1 : 0];
                            
                            for (int i = 0; i < localCurrentDmx.Channels; i++) {
                                // Linear blend from the current step to the next, using the
                                // fractional part of the position; the byte cast truncates the
                                // result.
                                output[device.DmxAddress + i] = (byte)(localCurrentDmx[i] + ((localNextDmx[i] - localCurrentDmx[i]) * (localDmxIterator % 1)));
                            }

                            continue;
                        }
                        // Without a local output, the first OutputLight in the day's scheduled
                        // outputs that targets this device is used the same way.
                        if (day.Outputs.Count(o => o.DeviceRef.Equals(device.ID) && o is OutputLight) > 0) {
                            OutputLight lightOut = day.Outputs.FirstOrDefault(o => o.DeviceRef.Equals(device.ID) && o is OutputLight) as OutputLight;
                            double dmxIterator = (effectTimer / ((lightOut.CycleTime > 0 ? lightOut.CycleTime : 1) / lightOut.DMX.Count)) % lightOut.DMX.Count;
                            DMXOutput currentDmx = lightOut.DMX[(int) dmxIterator];
                            DMXOutput nextDmx = lightOut.DMX[(int)dmxIterator + 1 < lightOut.DMX.Count ? (int)dmxIterator + 1 : 0];

                            for (int i = 0; i < currentDmx.Channels; i++) {
                                output[device.DmxAddress + i] = (byte)(currentDmx[i] + ((nextDmx[i] - currentDmx[i]) * (dmxIterator % 1)));
                            }
                        }
                    }
                    // Sensor effects are blended on top of the scheduled values, so they run after
                    // the device loop.
                    output = SensorGenerator(day, output, universe, effectTimer);
                    if (CurSettings.Fader.Fading == true) {
                        // The fade ends FadeInTime seconds of the new day after it started. After
                        // that the new day's frame is sent unchanged.
                        if (DateTime.Now > CurSettings.Fader.FadeStartTime.AddSeconds(day.FadeInTime)) {
                            CurSettings.Fader.Fading = false;
                            fadeWatch.Stop();
                        }
                        else {
                            // This local shadows the field of the same name. The old day's
                            // animation continues from the saved timer plus the time since the
                            // fade began.
                            double fadeEffectTimer = (fadeWatch.Elapsed.TotalSeconds + this.fadeEffectTimer);
                            
                            // The old day's frame is built into a separate array of the same
                            // length and then blended with the new frame.
                            var fadeOutput = new byte[output.Length];
                            foreach (var device in devs.Where(d => d.Identifying == false && d.Enabled)) {
                                // Same priority as for the new day: a local output wins over the
                                // scheduled output. A device with neither keeps zeros.
                                if (CurSettings.Fader.FadeFromDay.LocalOutputs.Count(o => o.DeviceRef.Equals(device.ID) && o.Enabled) > 0) {
                                    LocalLightOutput outp = CurSettings.Fader.FadeFromDay.LocalOutputs.FirstOrDefault(o => o.DeviceRef.Equals(device.ID) && o.Enabled);
                                    if (outp != null) {
                                        double localDmxIterator = (fadeEffectTimer / ((outp.CycleTime > 0 ? outp.CycleTime : 1) / outp.DMX.Count)) % outp.DMX.Count;
                                        DMXOutput localCurrentDmx = outp.DMX[(int)localDmxIterator];
                                        DMXOutput localNextDmx = outp.DMX[(int)localDmxIterator + 1 < outp.DMX.Count ? (int)localDmxIterator + 1 : 0];

                                        for (int i = 0; i < localCurrentDmx.Channels; i++) {
                                            fadeOutput[device.DmxAddress + i] = (byte)(localCurrentDmx[i] + ((localNextDmx[i] - localCurrentDmx[i]) * (localDmxIterator % 1)));
                                        }
                                    }
                                    continue;
                                }
                                if (CurSettings.Fader.FadeFromDay.Outputs.Count(o => o.DeviceRef.Equals(device.ID) && o is OutputLight) > 0) {
                                    OutputLight lightOut = CurSettings.Fader.FadeFromDay.Outputs.FirstOrDefault(o => o.DeviceRef.Equals(device.ID) && o is OutputLight) as OutputLight;
                                    if (lightOut != null) {
                                        double dmxIterator = (fadeEffectTimer / ((lightOut.CycleTime > 0 ? lightOut.CycleTime : 1) / lightOut.DMX.Count)) % lightOut.DMX.Count;
                                        DMXOutput currentDmx = lightOut.DMX[(int)dmxIterator];
                                        DMXOutput nextDmx = lightOut.DMX[(int)dmxIterator + 1 < lightOut.DMX.Count ? (int)dmxIterator + 1 : 0];

                                        for (int i = 0; i < currentDmx.Channels; i++) {
                                            fadeOutput[device.DmxAddress + i] = (byte)(currentDmx[i] + ((nextDmx[i] - currentDmx[i]) * (dmxIterator % 1)));
                                        }
                                    }
                                }
                                
                            }
                            // Sensor effects for the old day use the current effectTimer, not the
                            // old day's timer.
                            fadeOutput = SensorGenerator(CurSettings.Fader.FadeFromDay, fadeOutput, universe, effectTimer);

                            // Works out to the seconds since the fade started, because the old
                            // day's FadeInTime appears in both terms and cancels.
                            double fadeMath = (CurSettings.Fader.FadeFromDay.FadeInTime - (CurSettings.Fader.FadeStartTime.AddSeconds(CurSettings.Fader.FadeFromDay.FadeInTime) - DateTime.Now).TotalSeconds);
                            // Each byte moves from the old day's value toward the new one by
                            // elapsed / day.FadeInTime. Example: 1.5 s into a 3 s fade blends old
                            // 200 and new 100 to 200 + (100 - 200) * 0.5 = 150.
                            for (int i = 1; i < output.Length; i++) {
                                output[i] = (byte)(fadeOutput[i] + (((output[i] - fadeOutput[i]) * ((fadeMath / day.FadeInTime) % 1))));
                            }
                        }

                    }
                    // True for the first 0.3 s of every whole second of effectTimer, which gives
                    // the identify blink.
                    bool blink = (effectTimer % 1) < .3;

                    // Identifying devices get all channels at 255 or 0. This runs after fades and
                    // sensors, so nothing else can cover the blink.
                    foreach (var d in devs.Where(d => d.Identifying)) {
                        for (int i = 0; i < d.Channels; i++) {
                            if (blink)
                                output[d.DmxAddress + i] = 255;
                            else
                                output[d.DmxAddress + i] = 0;
                        }
                    }
                    // Disabled devices are zeroed last, overriding anything written to their
                    // channels before.
                    foreach (var d in devs.Where(d => d.Enabled == false)) {
                        for (int i = 0; i < d.Channels; i++) {
                            output[d.DmxAddress + i] = 0;
                        }
                    }
                    #endregion
                }
                catch (Exception e) {
                    // Any exception is logged, and the frame is returned as it stood at that
                    // point.
                    ErrorLog.Instance.Log("OutputController OutputGenerator: " + e);
                }
            }
            // Recorded on the normal path too, so the next call can compare day IDs for a change.
            CurSettings.LastDay = day;
            
            return output;
        }

        /// <summary>
        /// Blends sensor-driven light outputs into the given frame in place and returns the same
        /// array. The universe limits which target devices are written, not which sensors are read.
        /// </summary>
        private byte[] SensorGenerator(iDay day, byte[] output, byte universe, double effectTimer) {

            try
            {
                // Every QR and proximity sensor in the shop is checked, whatever its own universe.
                foreach (var sensor in CurShop.DeviceCollection.Where(d => d.Type == DeviceType.ProxSensor || d.Type == DeviceType.QRSensor))
                {
                    // Each sensor has its own try, so a fault in one sensor is logged and the rest
                    // are still applied.
                    try
                    {
                        if (sensor.Type == DeviceType.QRSensor)
                        {
                            OutputQRSensor sensorOut = null;
                            // A sensor with an enabled local output in the day gets no sensor
                            // effect, because sensorOut stays null.
                            if (day.LocalOutputs.Count(o => o.DeviceRef.Equals(sensor.ID) && o.Enabled) <= 0)
                            {
                                sensorOut = day.Outputs.FirstOrDefault(o => o.DeviceRef.Equals(sensor.ID) && o is OutputQRSensor) as OutputQRSensor;
                            }
                            if (sensorOut != null)
                            {
                                // Each activated sales object goes through fade-in, a hold at full
                                // effect, and fade-out. Activated and StartTime are set by
                                // DBSyncronizer; ForcedStopTime marks the start of fade-out.
                                foreach (var salesObj in sensorOut.QRSalesObjects)
                                {
                                    if (salesObj.Activated)
                                    {
                                        if (salesObj.ForcedStopTime != null)
                                        {
                                            // Fade-out length is set on the first frame after the
                                            // stop. If fade-in was still running, the fade-out
                                            // gets FadeTime minus the fade-in time that was left.
                                            if (salesObj.FadeOutTimeLeft == new TimeSpan())
                                            {
                                                if (salesObj.FadeInTimeLeft != new TimeSpan())
                                                {
                                                    salesObj.FadeOutTimeLeft = new TimeSpan(0,0,(int)salesObj.FadeTime) - salesObj.FadeInTimeLeft;
                                                }
                                                else
                                                {
                                                    // If the stop happened less than FadeTime seconds
                                                    // ago, a full fade-out is set. Otherwise the object
                                                    // is reset to inactive with no stop time.
                                                    if (salesObj.ForcedStopTime.Value.AddSeconds(salesObj.FadeTime) > DateTime.Now)
                                                    {
                                                        salesObj.FadeOutTimeLeft = new TimeSpan(0, 0, (int)salesObj.FadeTime);
                                                    }
                                                    else
                                                    {
                                                        salesObj.ForcedStopTime = null;
                                                        salesObj.Activated = false;
                                                    }
                                                }
                                                
                                            }
                                            if (salesObj.FadeOutTimeLeft.TotalSeconds > 0)
                                            {
                                                // Counts down toward StartTime + 2 × FadeTime +
                                                // StayTime. Example: with FadeTime 2 and StayTime 10
                                                // the end is 14 s after start, so at 13 s one second
                                                // is left.
                                                TimeSpan fadeLeft = salesObj.StartTime.AddSeconds(salesObj.FadeTime*2f + salesObj.StayTime) - DateTime.Now;
                                                if (fadeLeft.TotalSeconds <= 0)
                                                {
                                                    salesObj.FadeOutTimeLeft = new TimeSpan();

                                                }
                                                else
                                                {
                                                    salesObj.FadeOutTimeLeft = fadeLeft;
                                                    // Rises from 0 toward 1 as the fade-out runs; with 1
                                                    // s left of a 2 s fade it is 0.5.
                                                    double fadedTime = 1f - (salesObj.FadeOutTimeLeft.TotalSeconds / salesObj.FadeTime);
                                                    foreach (OutputLight salesOutput in salesObj.OutputsToApply)
                                                    {
                                                        // The target must be an enabled, non-identifying
                                                        // device with an address in this universe; otherwise
                                                        // that output is skipped.
                                                        Device curDevice = CurShop.DeviceCollection.FirstOrDefault(d => !d.Identifying && d.Enabled && d.ID.Equals(salesOutput.DeviceRef) && d.Universe == universe && d.DmxAddress > 0);
                                                        if (curDevice != null)
                                                        {
                                                            double salesDmxIterator = (effectTimer / ((salesOutput.CycleTime > 0 ? salesOutput.CycleTime : 1) / salesOutput.DMX.Count)) % salesOutput.DMX.Count;
                                                            DMXOutput currentDmx = salesOutput.DMX[(int)salesDmxIterator];
                                                            DMXOutput nextDmx = salesOutput.DMX[(int)salesDmxIterator + 1 < salesOutput.DMX.Count ? (int)salesDmxIterator + 1 : 0];
                                                            Trace.WriteLine("faded time: " + fadedTime);
                                                            for (int i = 0; i < currentDmx.Channels; i++)
                                                            {
                                                                double dmxValue = (byte)(currentDmx[i] + ((nextDmx[i] - currentDmx[i]) * (salesDmxIterator % 1)));
                                                                // At fadedTime 0 the byte is the sales effect value;
                                                                // as fadedTime rises it moves toward the value
                                                                // already in the frame.
                                                                output[curDevice.DmxAddress + i] = (byte)(dmxValue + (output[curDevice.DmxAddress + i] - dmxValue) * fadedTime);
                                                            }

                                                        }
                                                    }
                                                }
                                                
                                            }
                                            else
                                            {
                                                // A negative remaining time is reset to zero here.
                                                salesObj.FadeOutTimeLeft = new TimeSpan();
                                            }
                                            
                                            
                                        }
                                        else
                                        {
                                            // Fade-in starts only if the object is still inside
                                            // its first FadeTime seconds. An object activated
                                            // later skips straight to the hold phase.
                                            if (salesObj.FadeInTimeLeft == new TimeSpan())
                                            {
                                                if (salesObj.StartTime.AddSeconds(salesObj.FadeTime) > DateTime.Now)
                                                {
                                                    salesObj.FadeInTimeLeft = new TimeSpan(0,0,(int)salesObj.FadeTime);
                                                }

                                            }
                                            if (salesObj.FadeInTimeLeft.TotalSeconds > 0)
                                            {
                                                // Time left until StartTime + FadeTime.
                                                TimeSpan fadeLeft = salesObj.StartTime.AddSeconds(salesObj.FadeTime) - DateTime.Now;
                                                if (fadeLeft.TotalSeconds <= 0)
                                                {
                                                    salesObj.FadeInTimeLeft = new TimeSpan();

                                                }
                                                else
                                                {
                                                    salesObj.FadeInTimeLeft = fadeLeft;
                                                    // Rises from 0 at activation toward 1 when fade-in
                                                    // ends.
                                                    double fadedTime = 1f - (salesObj.FadeInTimeLeft.TotalSeconds / salesObj.FadeTime);
                                                    foreach (OutputLight salesOutput in salesObj.OutputsToApply)
                                                    {
                                                        Device curDevice = CurShop.DeviceCollection.FirstOrDefault(d => !d.Identifying && d.Enabled && d.ID.Equals(salesOutput.DeviceRef) && d.Universe == universe && d.DmxAddress > 0);
                                                        if (curDevice != null)
                                                        {
                                                            double salesDmxIterator = (effectTimer / ((salesOutput.CycleTime > 0 ? salesOutput.CycleTime : 1) / salesOutput.DMX.Count)) % salesOutput.DMX.Count;
                                                            Trace.WriteLine("faded time: " + fadedTime);
                                                            DMXOutput currentDmx = salesOutput.DMX[(int)salesDmxIterator];
                                                            DMXOutput nextDmx = salesOutput.DMX[(int)salesDmxIterator + 1 < salesOutput.DMX.Count ? (int)salesDmxIterator + 1 : 0];

                                                            for (int i = 0; i < currentDmx.Channels; i++)
                                                            {
                                                                double dmxValue = (byte)(currentDmx[i] + ((nextDmx[i] - currentDmx[i]) * (salesDmxIterator % 1)));
                                                                // The opposite direction of fade-out: moves from the
                                                                // frame's existing value toward the sales effect
                                                                // value as fadedTime rises.
                                                                output[curDevice.DmxAddress + i] =(byte) (output[curDevice.DmxAddress + i] + (dmxValue - output[curDevice.DmxAddress + i] )* fadedTime);
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                            // Hold phase: applies once no fade-in time is left,
                                            // which can already be the same frame in which fade-in
                                            // ended.
                                            if (salesObj.FadeInTimeLeft == new TimeSpan())
                                            {
                                                // After FadeTime + StayTime (cast to whole seconds)
                                                // since start, the stop time is set, and the
                                                // fade-out branch takes over from the next frame.
                                                // Example: FadeTime 2, StayTime 10 stops at 12 s.
                                                if (salesObj.StartTime.AddSeconds((int)(salesObj.FadeTime + salesObj.StayTime)) < DateTime.Now)
                                                {
                                                    salesObj.ForcedStopTime = DateTime.Now;
                                                }
                                                foreach (OutputLight salesOutput in salesObj.OutputsToApply)
                                                {
                                                    Device curDevice = CurShop.DeviceCollection.FirstOrDefault(d => !d.Identifying && d.Enabled && d.ID.Equals(salesOutput.DeviceRef) && d.Universe == universe && d.DmxAddress > 0);
                                                    if (curDevice != null)
                                                    {
                                                        double salesDmxIterator = (effectTimer / ((salesOutput.CycleTime > 0 ? salesOutput.CycleTime : 1) / salesOutput.DMX.Count)) % salesOutput.DMX.Count;
                                                        DMXOutput currentDmx = salesOutput.DMX[(int)salesDmxIterator];
                                                        DMXOutput nextDmx = salesOutput.DMX[(int)salesDmxIterator + 1 < salesOutput.DMX.Count ? (int)salesDmxIterator + 1 : 0];

                                                        for (int i = 0; i < currentDmx.Channels; i++)
                                                        {
                                                            // During the hold, the sales effect fully replaces
                                                            // the frame values on the target channels.
                                                            output[curDevice.DmxAddress + i] = (byte)(currentDmx[i] + ((nextDmx[i] - currentDmx[i]) * (salesDmxIterator % 1)));
                                                        }

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (sensor.Type == DeviceType.ProxSensor)
                        {
                            // A proximity sensor without a serial cannot be matched to its device
                            // and is skipped.
                            if (!String.IsNullOrEmpty(sensor.Serial))
                            {
                                // Finds the proximity device with this serial; null when no device
                                // is attached with that serial.
                                ProximityHandler.ProxOutputters.ProxOutputter ftdi = ProximityHandler.ProxController.Instance.GetFTDIBySerial(sensor.Serial);

                                if (ftdi != null)
                                {
                                    OutputProximitySensor proxOut = null;
                                    // Same rule as for QR sensors: an enabled local output for the
                                    // sensor turns off its effect.
                                    if (day.LocalOutputs.Count(o => o.DeviceRef.Equals(sensor.ID) && o.Enabled) <= 0)
                                    {
                                        proxOut = day.Outputs.FirstOrDefault(o => o.DeviceRef.Equals(sensor.ID) && o is OutputProximitySensor) as OutputProximitySensor;
                                    }
                                    if (proxOut != null)
                                    {
                                        int proxRead = ftdi.LastProxRead;
                                        // Hysteresis: the stored value changes only when a new
                                        // reading differs from it by more than 6. Example: with
                                        // 100 stored, readings from 94 to 106 keep 100, and 107
                                        // replaces it.
                                        if (proxOut.LastProxSet > proxRead + 6 || proxOut.LastProxSet < proxRead - 6)
                                        {
                                            proxOut.LastProxSet = proxRead;
                                        }
                                        double closeness = 0;
                                        // A larger reading counts as closer. At or above
                                        // CloseUpDistance the effect is applied in full.
                                        if (proxOut.LastProxSet >= proxOut.CloseUpDistance)
                                        {
                                            closeness = 1;
                                        }
                                        else
                                        {
                                            // A positive reading at or below FarAwayDistance gives
                                            // no effect.
                                            if (proxOut.LastProxSet <= proxOut.FarAwayDistance && proxOut.LastProxSet > 0)
                                            {
                                                closeness = 0;
                                            }
                                            else
                                            {
                                                // In between, the reading is placed on the line from
                                                // FarAwayDistance to CloseUpDistance. A reading of
                                                // zero or below also lands here.
                                                closeness = (proxOut.LastProxSet - proxOut.FarAwayDistance) / (proxOut.CloseUpDistance - proxOut.FarAwayDistance);
                                            }
                               
                                        }
                                        // Only a positive closeness changes the frame, so a zero
                                        // or negative result leaves it as it is.
                                        if (closeness > 0)
                                        {
                                            foreach (OutputLight outputToApply in proxOut.OutputsToApply)
                                            {
                                                Device curDevice = CurShop.DeviceCollection.FirstOrDefault(d => !d.Identifying && d.Enabled && d.ID.Equals(outputToApply.DeviceRef) && d.Universe == universe && d.DmxAddress > 0);
                                                if (curDevice != null)
                                                {
                                                    double dmxIterator = (effectTimer / ((outputToApply.CycleTime > 0 ? outputToApply.CycleTime : 1) / outputToApply.DMX.Count)) % outputToApply.DMX.Count;
                                                    DMXOutput currentDmx = outputToApply.DMX[(int)dmxIterator];
                                                    DMXOutput nextDmx = outputToApply.DMX[(int)dmxIterator + 1 < outputToApply.DMX.Count ? (int)dmxIterator + 1 : 0];

                                                    for (int i = 0; i < currentDmx.Channels; i++)
                                                    {
                                                        // Moves each channel from its current frame value
                                                        // toward the effect value by the closeness fraction;
                                                        // at closeness 1 the effect value replaces it.
                                                        output[curDevice.DmxAddress + i] = (byte)(output[curDevice.DmxAddress + i] + (((byte)(currentDmx[i] + ((nextDmx[i] - currentDmx[i]) * (dmxIterator % 1))) - output[curDevice.DmxAddress + i])*closeness));
                                                    }

                                                }
                                            }
                                        }


                                       
                                    }
                                }
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        // Logs the failure for this one sensor and goes on to the next.
                        ErrorLog.Instance.Log("OutputController SensorGenerator loop: " + e);
                    }
                }
            }
            catch(Exception e)
            {
                // Catches failures in enumerating the device collection itself. The frame is
                // returned with whatever was applied before the failure.
                ErrorLog.Instance.Log("OutputController SensorGenerator: " + e);
            }
            
            // The same array that was passed in, changed in place.
            return output;
        }

        /// <summary>
        /// Calculates the elapsed seconds of the current DaySplit
        /// </summary>
        private double ElapsedDaySplitSeconds() {
            // Stays 0 if anything below throws, because the catch does nothing.
            double output = 0;
            try {
                if (CurSettings.ForcedOutput != null) {
                    // A forced output is timed from ForceStartTime, not from the split's start
                    // time of day.
                    return (DateTime.Now - CurSettings.ForceStartTime).TotalSeconds;
                }
                DaySplit dsp = GetTimePeriod();
                // Current time of day minus the split's start.
                TimeSpan difference = new TimeSpan(0, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond)
                    - dsp.StartTime;
                // A negative difference means the split started before midnight, so a day is
                // added. Example: start 22:00 and now 01:30 gives -20.5 h + 24 h = 3.5 h, which is
                // 12600 s.
                if ((new TimeSpan(0, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond)
                        - dsp.StartTime) < new TimeSpan()) {
                    difference = difference.Add(TimeSpan.FromDays(1));
                }
                output = difference.TotalSeconds;
            }
            catch (Exception e) {
            }
            return output;
        }
        /// <summary>
        /// Getter for the current DaySplit
        /// </summary>
        private DaySplit GetTimePeriod() {
            try {
                if (CurSettings.AutoPreview != null) {
                    return CurSettings.AutoPreview;
                }
                if (CurSettings.ForcedOutput != null) {
                    return CurSettings.ForcedOutput;
                }
                // Sorted by StartDate so each period runs until the next one begins.
                List<TimeSplit> timeCollection = CurShop.TimeCollection.OrderBy(t => t.StartDate).ToList();
                foreach (TimeSplit timSpl in timeCollection) {
                    // Today's month and day are placed in a fixed year and compared with each
                    // StartDate. The first period starting after today means the one before it is
                    // active. If that is the first period, the last period is used, since it runs
                    // across the turn of the year.
                    if (timSpl.StartDate > new DateTime(2016, DateTime.Now.Month, DateTime.Now.Day)) {
                        if (timeCollection.IndexOf(timSpl) - 1 < 0) {
                            return GetDaySplit(timeCollection.Last().WeekCollection);
                        }
                        return GetDaySplit(timeCollection[timeCollection.IndexOf(timSpl) - 1].WeekCollection);

                    }
                    else {
                        // If no period starts after today, the last period is active. Example:
                        // periods starting in March and October give October in December and in
                        // January.
                        if (timeCollection.IndexOf(timSpl) == timeCollection.Count - 1) {
                            return GetDaySplit(timeCollection.Last().WeekCollection);
                        }
                    }
                }

            }
            catch (Exception e) {
                ErrorLog.Instance.Log("OutputController GetTimePeriod: " + e);
            }
            // An empty time collection or a thrown exception gives an empty DaySplit.
            return new DaySplit();
        }
        /// <summary>
        /// Getter for the current Dayplan
        /// </summary>
        private DaySplit GetDaySplit(ObservableCollection<WeekSplit> weeks) {
            try {
                foreach (WeekSplit weekSpl in weeks) {
                    if (weekSpl.WeekDays[(int)DateTime.Now.DayOfWeek]) {
                        // Within that week, the split with the latest StartTime that is not after
                        // the current time is active.
                        var dayspl = weekSpl.DayCollection.OrderBy(d => d.StartTime).ToList();
                        foreach (DaySplit daySpl in dayspl) {
                            if (daySpl.StartTime > new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second)) {
                                // If the first split starts later than now, the last split is
                                // still running from the previous evening. Example: splits at
                                // 06:00 and 18:00 at 03:00 give the 18:00 split.
                                if (dayspl.IndexOf(daySpl) - 1 < 0) {
                                    return dayspl.Last();
                                }
                                return dayspl[dayspl.IndexOf(daySpl) - 1];
                            }
                            else {
                                if (dayspl.IndexOf(daySpl) == dayspl.Count - 1) {
                                    return dayspl.Last();
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e) {
                ErrorLog.Instance.Log("OutputController GetDaySplit: " + e);
            }
            // An empty DaySplit comes back when no week matches today, when a matching week has no
            // day splits, or when an exception is thrown.
            return new DaySplit();
        }
        /// <summary>
        /// Method for checking if the current DaySplit is linked with a DayGroup and then returning it
        /// </summary>
        private Model.iDay CheckIfGrouped(DaySplit day) {
            try {
                if (day.GroupID != null) {
                    DayGroup group = CurShop.GroupCollection.FirstOrDefault(g => g.ID.Equals(day.GroupID));
                    return group != null ? (iDay)group : day;
                }
            }
            catch (Exception e) {
                ErrorLog.Instance.Log("OutputController CheckIfGrouped: " + e);
            }
            return day;
        }

        /// <summary>
        /// Chooses which of the two connection strings below is used.
        /// </summary>
        private bool Debug = true;
        private string connectionString {
            get {
                if (Debug)
                {
                    return "Data Source=(localdb)\\Projects;Initial Catalog=ShopspotDB;Integrated Security=True;Connect Timeout=15;Encrypt=False;TrustServerCertificate=False";
                }
                return "Data Source=sqlserver.example;Initial Catalog=shop_db;User ID=shop_user;Password=YOUR_PASSWORD";
            }
        }
        /// <summary>
        /// Every 100 ms it connects if needed, then for each QR sensor pushes its sales objects and
        /// activates those reported as checked in. The generator thread then fades these in.
        /// </summary>
        private void DBSyncronizer()
        {
            Stopwatch syncTo10Hz = new Stopwatch();
            syncTo10Hz.Start();
            while (true)
            {
                // A pass that has to connect does no sync work; syncing starts on a later pass
                // that finds the connection open.
                if (!DBController.Instance.IsOpen)
                {
                    DBController.Instance.Connect(connectionString);
                }
                else
                {
                    // The day is resolved the same way as in OutputGenerator, but only scheduled
                    // Outputs are searched here, not local outputs.
                    DaySplit ds = GetTimePeriod();
                    iDay day = CheckIfGrouped(ds);

                    List<Device> qrSensors = CurSettings.CurrentShop.DeviceCollection.Where(d => d.Type == DeviceType.QRSensor).ToList();

                    // Called on every open pass, even when the shop has no QR sensors.
                    DBController.Instance.SyncSensors(qrSensors);
                    if (qrSensors.Count > 0)
                    {

                        foreach (Device sensor in qrSensors)
                        {
                            try
                            {
                                OutputQRSensor sensorOut = day.Outputs.FirstOrDefault(o => o.DeviceRef.Equals(sensor.ID) && o is OutputQRSensor) as OutputQRSensor;
                                if (sensorOut != null)
                                {
                                    // Pushes the sensor's sales objects first, then asks which of
                                    // them are checked in.
                                    DBController.Instance.SyncSales(sensor.ID, sensorOut.QRSalesObjects.ToList());
                                    List<Guid> checkIn = DBController.Instance.GetChecked(sensor.ID);

                                    foreach (Guid id in checkIn)
                                    {
                                        QRSalesObject cur = sensorOut.QRSalesObjects.FirstOrDefault(obj => obj.ID.Equals(id));
                                        if (cur != null)
                                        {
                                            // Only inactive objects are started, so a repeated
                                            // check-in does not reset StartTime and restart the
                                            // fade-in.
                                            if (!cur.Activated)
                                            {
                                                cur.StartTime = DateTime.Now;
                                                cur.Activated = true;
                                            }


                                        }

                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure for one sensor is logged, and the other sensors are
                                // still synced in this pass.
                                ErrorLog.Instance.Log("OutputController DBSyncronizer: " + e);
                            }

                        }
                    }
                }
                // Waits in 10 ms sleeps until 100 ms have passed since the last restart, so passes
                // run at about 10 Hz while the work stays under 100 ms.
                while(syncTo10Hz.Elapsed.TotalMilliseconds < 100)
                {
                    Thread.Sleep(10);
                }
                syncTo10Hz.Restart();

            }
        }
    }
}
