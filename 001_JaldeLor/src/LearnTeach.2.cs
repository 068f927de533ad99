/*
 * Static helpers for the configuration dialog that pair devices with a bus device over its
 * BusAccess connection and format stored chip IDs. They send teach-in commands, poll for received
 * telegrams, and match them against the device catalogue or a selected EEP. TeachDevice and the
 * two LearnDevice…ChipsId methods follow the same sequence: create dialog.ba if needed, connect,
 * write a 10-byte parameter block, write a command, start it, poll its status, and disconnect. The
 * static learning flag is shared by both learn loops, by the helpers that decide when learning
 * ends, and by the public Learning property. Setting Learning to false from a UI event ends the
 * loops, because they pump messages with Application.DoEvents between polls. ImportDeviceChips
 * turns every configured device into a display row with hex chip-ID strings.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using EIBA.Interop.EtecHawk;
using JaldeLor.Model;
using System.Xml;
using JaldeLor.Properties;

namespace JaldeLor
{
    public static class LearnTeach
    {
        #region Attributes

        /// <summary>
        /// Shared by LearnDeviceChipsId, LearnDeviceIntesisChipsId, LearnNewDevice and
        /// LearnEEPChip; the learn loops run only while it is true.
        /// </summary>
        private static bool learning;
        /// <summary>
        /// Setting this to false from a UI handler stops a running learn loop at its next poll,
        /// since both loops call Application.DoEvents and then recheck the flag.
        /// </summary>
        public static bool Learning
        {
            get { return learning; }
            set { learning = value; }
        }

        #endregion Attributes

        #region Configuration LearnTeach. Public Functions

        //This method is used in //KNX ENO HW CONFIGURATION -> Device List and in //TEACH PANEL
        /// <summary>
        /// Gets a Device EEps and copy into SettingEEP[]
        /// The method is used in //KNX ENO HW CONFIGURATION -> Device List to get the EEP from the Hashtable ListOfDevices_v2
        /// The method is used in //TEACH PANEL to get the EEP from the Hashtable ListOfDevices_v2
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static SettingEEP_v2[] GetDeviceEEPsArray(int deviceId, Settings_v2 settings)
        {
            // Scans every device and matches on its index field rather than on the hashtable key,
            // so the first device whose index equals deviceId wins.
            foreach (SettingDevice_v2 setDev in settings.ListOfDevices_v2.Values)
            {
                if (setDev.index == deviceId)
                {
                    int i = 0;
                    // The array is sized from the EEP collection, so a device with no EEPs yields
                    // an empty array, not null.
                    SettingEEP_v2[] eepList = new SettingEEP_v2[setDev.listOfEEPs_v2.Values.Count];
                    foreach (SettingEEP_v2 eep in setDev.listOfEEPs_v2.Values)
                    {
                        eepList[i] = eep;
                        i++;
                    }
                    return eepList;
                }
            }
            // Null means no device has this index; callers must tell this apart from an empty
            // array.
            return null;
        }

        /// <summary>
        /// Gets a Device EEP only if there is only 1 EEP
        /// The method is used in //TEACH PANEL to get the EEP from the Hashtable ListOfDevices_v2 
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static SettingEEP_v2 GetDeviceEEPs(int deviceId, Settings_v2 settings)
        {
            // Matches on the device index field, as GetDeviceEEPsArray does.
            foreach (SettingDevice_v2 setDev in settings.ListOfDevices_v2.Values)
            {
                if (setDev.index == deviceId)
                {
                    // Returns the first EEP in the collection's enumeration order, whatever the
                    // count. If a matching device has no EEPs, the outer loop goes on to later
                    // devices.
                    foreach (SettingEEP_v2 eep in setDev.listOfEEPs_v2.Values)
                    {
                        return eep;
                    }
                }
            }
            // Null when no device with this index has any EEP.
            return null;
        }

        //this method is used at KNX ENO CONFIGURATION EEP and TEACH PANEL
        /// <summary>
        /// Send teach-in control frame 
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="eep"></param>
        /// <param name="dev"></param>
        /// <param name="useConn"></param>
        /// <param name="isBidi"></param>
        /// <param name="teachNumber"></param>
        /// <returns>
        /// true: success
        /// false: failure
        /// </returns>
        public static bool TeachDevice(configuration dialog, SettingEEP_v2 eep, SettingDevice_v2 dev, bool useConn, bool isBidi, int teachNumber)
        {
            bool result = true;  //success

            // With useConn false, the caller must already hold an open connection in dialog.ba.
            // LearnEEPChip relies on this during a diagnosis session, and the method then neither
            // connects nor disconnects.
            if (useConn)
            {
                if (dialog.ba == null)
                {
                    dialog.ba = new BusAccess(dialog.Handle, dialog);
                }

                // A failed connect shows an error box and returns before any command is written.
                if (!dialog.ba.connect(dialog))
                {
                    MessageBox.Show(Resources.error1, Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            // Parameter block: byte 0 is 0x01, byte 1 is the TX channel's absolute index, bytes
            // 2–4 are rorg, func and type, and byte 5 is the bidirectional flag set below.
            // Convert.ToByte throws OverflowException for an index outside 0–255, and a null
            // txChannel_v2 throws before anything is sent.
            byte[] commandParm = new byte[10] { 0x01, Convert.ToByte(eep.txChannel_v2.absolutIndex), eep.rorg, eep.func, eep.type, 0x0, 0x0, 0x0, 0x0, 0x0 };

            if (isBidi)
            {
                commandParm[5] = 0x01;
            }

            // Parameters must be written before the command and the start, because the start sends
            // whatever was last written.
            if (!dialog.ba.write_intObj_parameters(dialog, commandParm))
            {
                return false;
            }

            //Command TeachIn
            if (!dialog.ba.write_intObj_command(dialog, (byte)IntObj.COMMAND.TEACHIN))
            {
                return false;
            }

            //Repeat n-times the teach-in command
            while (teachNumber > 0)
            {
                // Each repetition restarts the already loaded TEACHIN command; with teachNumber 0
                // or less nothing is sent and result stays true.
                if (!dialog.ba.write_intObj_start(dialog))
                {
                    return false;
                }

                //Wait for telegram to be sent.
                int numTries = 5;
                int current = 0;
                bool cycleEnd = false;

                // Polls the status up to 5 times, sleeping 100 ms after each miss, so each
                // repetition waits about half a second at most before being logged as a failure.
                while (!cycleEnd)
                {
                    byte status = (byte)IntObj.STATUS.NONE;
                    dialog.ba.read_intObj_status(dialog, ref status);
                    // A success sets result back to true, so result reflects only the last
                    // repetition. For example, with teachNumber 2, a failed first send followed by
                    // a good second send returns true.
                    if (dialog.ba.intObj_status_isOk(dialog, (byte)IntObj.COMMAND.TEACHIN, status))
                    {
                        result = true;
                        cycleEnd = true;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(100);
                        current++;
                        if (current >= numTries)
                        {
                            dialog.write_stdout_line("Command Teach In failure (after " + current + " attempts)!");
                            result = false;
                            cycleEnd = true;
                        }
                    }
                }

                // A failed repetition does not stop the loop; the remaining repetitions are still
                // sent.
                teachNumber--;
            } //end While teachNumber
            
            // Only a connection opened by this call is closed here; a failed disconnect overrides
            // a good teach result with false.
            if (useConn)
            {
                if (!dialog.ba.disconnect(dialog))
                {
                    return false;
                }
            }

            return result;
        }

        //This method is used only in //TEACH PANEL. To learn the RX chips id
        /// <summary>
        /// Learn Chips Id of a device at TEACH PANEL
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="eep">
        /// If eep != null then the SettingEEP_v2 will be used to learn the Chips Id
        /// If eep == null then an eep will be created inside this method. This is used to learn any new device
        /// </param>
        /// <param name="dev"></param>
        /// <param name="rowIndex"></param>
        /// <param name="isBidi"></param>
        /// <param name="settings"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static SortedList LearnDeviceChipsId(configuration dialog, SettingEEP_v2 eep, SettingDevice_v2 dev, int rowIndex, bool isBidi, Settings_v2 settings, ref byte[] response, Panel panel, Panel rockerpanel)
        {
            // Stays null if the loop ends before a new telegram is handled, for example when
            // Learning is cleared from the UI. Callers read null as "nothing learned or connection
            // failure".
            SortedList deviceList = null;
            
            // The wait cursor covers connect and diagnosis-mode start and is reset on every exit
            // from this section.
            Cursor.Current = Cursors.WaitCursor;

            if (dialog.ba == null)
            {
                dialog.ba = new BusAccess(dialog.Handle, dialog);
            }

            if (!dialog.ba.connect(dialog))
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(Resources.error2, Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            //initializes network-stack functional unit "FU_Diagnostik"
            if (!dialog.ba.startOrStop_diagnosisMode(dialog, true))
            {
                // Diagnosis mode must be on for spontaneous telegrams to be read; if it fails to
                // start, the connection opened above is closed before returning null.
                Cursor.Current = Cursors.Default;
                MessageBox.Show(Resources.error3, Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                dialog.ba.disconnect(dialog);
                return null;
            }

            // The panels are shown only after the bus is ready, and DoEvents lets them paint
            // before the polling loop takes over the UI thread.
            panel.Visible = true;
            if (rockerpanel != null) rockerpanel.Visible = true;
            Application.DoEvents();
            Cursor.Current = Cursors.Default;

            // Holds the last handled telegram so the same bytes seen again, such as a repeated
            // send, are acknowledged but not processed twice. AreEqualByteArray reads 10 bytes of
            // response and CopyByteArray writes response.Length bytes into this 10-byte buffer, so
            // response must be 10 bytes long.
            byte[] lastResponse = new byte[10] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };
            byte[] sponStatus = new byte[1];

            // The loop below ends only when LearnNewDevice, LearnEEPChip or an external
            // Learning=false clears this flag.
            learning = true;
            while (learning)
            {
                // Both reads run on every pass, but response is used only when the status byte is
                // 1.
                dialog.ba.read_intObj_spon_status(dialog, ref sponStatus);
                dialog.ba.read_intObj_spon_data(dialog, ref response);

                if (sponStatus[0] == 1)
                {
                    // The first telegram is always handled unless it is all zeros, since
                    // lastResponse starts as zeros.
                    if (!AreEqualByteArray(lastResponse, response))
                    {
                        // A null eep means a new device is being identified from the catalogue;
                        // otherwise the telegram's sender ID is stored into the given EEP's RX
                        // chip list.
                        if (eep == null)
                        {
                            //It is not a learn paired, so will be created al SortedList of devices learnt. It is used in DeviceList class method: LearnNewDevice
                            deviceList = LearnNewDevice(dialog, response, settings);
                        }
                        else
                        {
                            LearnEEPChip(response, eep, dev, isBidi, rowIndex, dialog);
                            // An empty SortedList marks that a telegram was handled for the given
                            // EEP, so the caller gets non-null even though no devices are listed.
                            deviceList = new SortedList();
                        }
                    }

                    // Every telegram with status 1 is acknowledged, duplicates included, so the
                    // next one can be reported.
                    byte[] sponAck = new byte[1] { 0x1 };
                    dialog.ba.write_intObj_spon_ack(dialog, sponAck);

                    // LearnChipsId may have masked byte 6 of response in place for 0xF6 telegrams,
                    // so the copy stores the masked bytes.
                    CopyByteArray(response, lastResponse);
                }
                // 50 ms between polls; DoEvents keeps the panels responsive and lets a cancel
                // button clear Learning.
                System.Threading.Thread.Sleep(50);
                Application.DoEvents();
            } //end Learning While

            // A failure to leave diagnosis mode is only reported; the method still disconnects and
            // returns its list.
            if (!dialog.ba.startOrStop_diagnosisMode(dialog, false))
            {
                MessageBox.Show(Resources.error4, Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // A failed disconnect discards whatever was learned and returns null.
            if (!dialog.ba.disconnect(dialog))
            {
                return null;
            }

            return deviceList;
        }

        /// <summary>
        /// Learn an Intesis deviceList of a device at TEACH PANEL
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="eepList">EEP array list</param>
        /// <param name="panel"></param>
        /// <returns></returns>
        public static bool LearnDeviceIntesisChipsId(configuration dialog, SettingEEP_v2[] eepList, Panel panel)
        {
            // True only if at least one RX chip ID was written from the learn response.
            bool result = false;

            Cursor.Current = Cursors.WaitCursor;

            if (dialog.ba == null)
            {
                dialog.ba = new BusAccess(dialog.Handle, dialog);
            }

            if (!dialog.ba.connect(dialog))
            {
                MessageBox.Show(Resources.error5, Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            //initializes network-stack functional unit "FU_Diagnostik"
            if (!dialog.ba.startOrStop_diagnosisMode(dialog, true))
            {
                MessageBox.Show(Resources.error3, Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                dialog.ba.disconnect(dialog);
                return false;
            }

            // The cursor is reset here but not on the failed-connect path above.
            Cursor.Current = Cursors.Default;

            panel.Visible = true;

            // Uses the RX channel of the first EEP, so eepList must be non-empty and
            // eepList[0].rxChannel_v2 non-null. Byte 0 = 0x01 is the value that is later
            // overwritten with 0 to send the same command again.
            byte[] commandParm = new byte[10] { 0x01, Convert.ToByte(eepList[0].rxChannel_v2.absolutIndex), 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };

            // Any failure among these three writes returns false at once, without the closing
            // command, diagnosis stop or disconnect below.
            if (!dialog.ba.write_intObj_parameters(dialog, commandParm))
            {
                return false;
            }

            //Command enter Intesis learn
            if (!dialog.ba.write_intObj_command(dialog, (byte)IntObj.COMMAND.INTESIS_LEARN))
            {
                return false;
            }

            if (!dialog.ba.write_intObj_start(dialog))
            {
                return false;
            }

            //Wait for intesis learn response.
            int numTries = 600;
            int current = 0;
            bool cycleEnd = false;
            learning = true;

            // Up to 600 polls of 100 ms, about 60 seconds, or until Learning is cleared from the
            // UI; cancelling leaves result false.
            while (!cycleEnd && learning)
            {
                byte status = (byte)IntObj.STATUS.NONE;
                dialog.ba.read_intObj_status(dialog, ref status);
                if (dialog.ba.intObj_status_isOk(dialog, (byte)IntObj.COMMAND.INTESIS_LEARN, status))
                {
                    cycleEnd = true;
                    //Read data from command invocation.
                    byte[] response = new byte[10];
                    // The response is read only after the command reports OK for INTESIS_LEARN.
                    dialog.ba.read_intObj_response(dialog, ref response);
                    // A first response byte of 0x00 or 0xFF is shown as one of two errors and no
                    // chip IDs are written.
                    if (response[0] == 0x00 || response[0] == 0xFF)
                    {
                        if (response[0] == 0x00)
                        {
                            MessageBox.Show(Resources.error6 + Constants.settings.KNXENOdeviceName + Resources.error15, Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show(Resources.error7, Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        // k counts RX channels filled so far; EEPs without an RX channel are
                        // skipped and do not use up a response byte.
                        int k = 0;
                        for (int i = 0; i < eepList.Length; i++)
                        {
                            if (eepList[i].rxChannel_v2 != null)
                            {
                                // The last ID byte comes from response[4+k] and response is 10
                                // bytes, so at most 6 RX channels (k 0–5) are filled and later
                                // ones are left unchanged.
                                if ((4 + k) < response.Length)
                                {
                                    // Every filled channel shares bytes 1–3 of the response and
                                    // takes its own fourth byte. For example, response
                                    // {0x05,0xAA,0xBB,0xCC,0x10,0x11,…} gives AA BB CC 10 to the
                                    // first RX channel and AA BB CC 11 to the second. Only slot 0
                                    // of each chip list is set.
                                    eepList[i].rxChannel_v2.chipIDs[0].Bytes[0] = response[1];
                                    eepList[i].rxChannel_v2.chipIDs[0].Bytes[1] = response[2];
                                    eepList[i].rxChannel_v2.chipIDs[0].Bytes[2] = response[3];
                                    eepList[i].rxChannel_v2.chipIDs[0].Bytes[3] = response[4 + k];
                                    eepList[i].rxChannel_v2.chipIDs[0].Used = true;
                                    k++;
                                    result = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // DoEvents runs only on a missed poll, which is where a cancel can arrive.
                    current++;
                    if (current >= numTries)
                    {
                        MessageBox.Show(Resources.error8, Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        result = false;
                        cycleEnd = true;
                    }
                    System.Threading.Thread.Sleep(100);
                    Application.DoEvents();
                }
            } //end Learning while

            //Send COMMAND.INTESIS_LEARN (0x24) with Intesis device command value 0 as Parameter 
            commandParm[0] = 0x0;

            // The closing command is sent after success, timeout and cancellation alike, with byte
            // 0 now 0 and byte 1 still the RX channel index.
            if (!dialog.ba.write_intObj_parameters(dialog, commandParm))
            {
                return false;
            }

            //Command exit learn mode
            if (!dialog.ba.write_intObj_command(dialog, (byte)IntObj.COMMAND.INTESIS_LEARN))
            {
                return false;
            }

            if (!dialog.ba.write_intObj_start(dialog))
            {
                return false;
            }

            // As in LearnDeviceChipsId, a diagnosis-stop failure is only reported.
            if (!dialog.ba.startOrStop_diagnosisMode(dialog, false))
            {
                MessageBox.Show(Resources.error4, Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (!dialog.ba.disconnect(dialog))
            {
                return false;
            }

            // A failed disconnect above returns false even when chip IDs were written.
            return result;
        }
        #endregion Configuration LearnTeach. Public Functions

        #region LearnTeach Staff

        /// <summary>
        /// Returns an ArrayList from a Class used only in //IMPORT AND EXPORT REDUCTION mode.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns>ArrayList of the class object ImportedDeviceChips</returns>
        public static ArrayList ImportDeviceChips(Settings_v2 settings)
        {
            // One ImportedDeviceChips per configured device, in the hashtable's enumeration order.
            ArrayList arrayList = new ArrayList();

            foreach (SettingDevice_v2 device in settings.ListOfDevices_v2.Values)
            {
                ImportedDeviceChips impDevice = new ImportedDeviceChips();
                impDevice.DeviceId = device.index;
                impDevice.DeviceNum = device.index;
                // Index is zero-based and the label is one-based with two digits: index 4 and name
                // "Lamp" give "N05: Lamp"; index 120 gives "N121: …".
                string name = "N" + (device.index + 1).ToString().PadLeft(2, '0') + ": " + device.name;
                impDevice.DeviceName = name;
                impDevice.IsActive = device.knxEnoIsMainlyActive;
                // Set to 1 by a TX channel and raised by 1 for an RX channel; after all EEPs, a
                // value above 1 marks the row as bidirectional.
                int channels = 0;

                foreach (SettingEEP_v2 eep in device.listOfEEPs_v2.Values)
                {
                    SettingChannel_v2 channel = null;
                    // Overwritten for every EEP, so the row shows the rorg, func and type of the
                    // device's last EEP.
                    impDevice.Rorg = eep.rorg;
                    impDevice.Func = eep.func;
                    impDevice.Type = eep.type;

                    // The name is rebuilt while no channel has been counted yet, usually only for
                    // the first EEP. Hex parts are uppercase and padded to two digits, so rorg
                    // 0xA5, func 2, type 5 give "N05: Lamp {A5-02-05}" followed by a newline and
                    // the catalogue full name.
                    if (channels == 0)
                    {
                        string rorg = string.Format("{0:X}", eep.rorg);
                        string func = string.Format("{0:X}", eep.func);
                        string type = string.Format("{0:X}", eep.type);
                        if (rorg.Length < 2) rorg = "0" + rorg;
                        if (func.Length < 2) func = "0" + func;
                        if (type.Length < 2) type = "0" + type;

                        // The full name is cut to its first 62 characters.
                        if (device.get_originalFullName(Constants.lang).Length > 62)
                        {
                            impDevice.DeviceName = name + " {" + rorg + "-" + func + "-" + type + "}" + "\n" + device.get_originalFullName(Constants.lang).Substring(0, 62);
                        }
                        else
                        {
                            impDevice.DeviceName = name + " {" + rorg + "-" + func + "-" + type + "}" + "\n" + device.get_originalFullName(Constants.lang);
                        }
                    }

                    // If an EEP has both channels, the RX channel is the one used for the chip
                    // columns, and channels becomes 2.
                    if (eep.txChannel_v2 != null)
                    {
                        channel = eep.txChannel_v2;
                        channels = 1;
                    }
                    if (eep.rxChannel_v2 != null)
                    {
                        channel = eep.rxChannel_v2;
                        channels++;
                    }

                    // In a device with several EEPs, an EEP without an RX channel contributes no
                    // chip data; a single-EEP device falls back to its TX channel.
                    if (device.listOfEEPs_v2.Count > 1 && eep.rxChannel_v2 == null)
                    {
                    }

                    else if (channel != null)
                    {
                        // Chip columns are overwritten by each qualifying EEP, so the last one
                        // wins. chipIDs must have at least 5 entries or this throws.
                        impDevice.MaxNumChips = channel.maxChipIDs;
                        if (channel.chipIDs[0].Used)
                        {
                            // Each used chip ID becomes two uppercase hex digits per byte:
                            // {0x01,0xA2,0x03,0x04} gives "01A20304"; unused slots give an empty
                            // string.
                            StringBuilder sb = new StringBuilder(channel.chipIDs[0].Bytes.Length * 2);
                            foreach (byte dataByte in channel.chipIDs[0].Bytes)
                            {
                                sb.AppendFormat("{0:X2}", dataByte);
                            }
                            impDevice.ChipID_1 = sb.ToString();
                        }
                        else
                        {
                            impDevice.ChipID_1 = String.Empty;
                        }

                        if (channel.chipIDs[1].Used)
                        {
                            StringBuilder sb = new StringBuilder(channel.chipIDs[1].Bytes.Length * 2);
                            foreach (byte dataByte in channel.chipIDs[1].Bytes)
                            {
                                sb.AppendFormat("{0:X2}", dataByte);
                            }
                            impDevice.ChipID_2 = sb.ToString();
                        }
                        else
                        {
                            impDevice.ChipID_2 = String.Empty;
                        }

                        if (channel.chipIDs[2].Used)
                        {
                            StringBuilder sb = new StringBuilder(channel.chipIDs[2].Bytes.Length * 2);
                            foreach (byte dataByte in channel.chipIDs[2].Bytes)
                            {
                                sb.AppendFormat("{0:X2}", dataByte);
                            }
                            impDevice.ChipID_3 = sb.ToString();
                        }
                        else
                        {
                            impDevice.ChipID_3 = String.Empty;
                        }

                        if (channel.chipIDs[3].Used)
                        {
                            StringBuilder sb = new StringBuilder(channel.chipIDs[3].Bytes.Length * 2);
                            foreach (byte dataByte in channel.chipIDs[3].Bytes)
                            {
                                sb.AppendFormat("{0:X2}", dataByte);
                            }
                            impDevice.ChipID_4 = sb.ToString();
                        }
                        else
                        {
                            impDevice.ChipID_4 = String.Empty;
                        }

                        if (channel.chipIDs[4].Used)
                        {
                            StringBuilder sb = new StringBuilder(channel.chipIDs[4].Bytes.Length * 2);
                            foreach (byte dataByte in channel.chipIDs[4].Bytes)
                            {
                                sb.AppendFormat("{0:X2}", dataByte);
                            }
                            impDevice.ChipID_5 = sb.ToString();
                        }
                        else
                        {
                            impDevice.ChipID_5 = String.Empty;
                        }
                    }
                }
                // Counted over all EEPs: a single EEP with TX and RX, or two EEPs with RX only,
                // gives channels 2 and a bidirectional row.
                if (channels > 1)
                {
                    impDevice.IsUnidirectional = false;
                }
                else
                {
                    impDevice.IsUnidirectional = true;
                }
                // A device with no EEPs is still listed, with only its plain name and
                // IsUnidirectional true.
                arrayList.Add(impDevice);
            }
            return arrayList;
        }

        /// <summary>
        /// Learns the chips id. Copy the device chip-id into eep
        /// </summary>
        /// <param name="response"></param>
        /// <param name="eep"></param>
        /// <param name="dev"></param>
        /// <returns>
        /// 1 OK. Copy completed, chip-id already known or no free position; No Error
        /// 0 Rorg of the telegram is not the same as the rorg of the SettingEEP_v2 object selected at KNX ENO CONFIGURATION.EEP
        /// -1 Error: telegram does not match the SettingEEP_v2 object, unknown rorg, or an Exception occurred
        /// </returns>
        public static int LearnChipsId(byte[] response, SettingEEP_v2 eep, SettingDevice_v2 dev)
        {
            int result;

            try
            {
                // Learning always targets the EEP's RX channel; a null rxChannel_v2 throws and is
                // reported by the catch below as -1.
                SettingChipID[] chipsIdList = eep.rxChannel_v2.chipIDs;
                int maxChips = eep.rxChannel_v2.maxChipIDs;
                int posChipId = -1;
                bool chipIdKnown = false;
                
                //Ignore teach in telegrams and UTE telegrams
                int id = 2;
                // Offset of the 4-byte sender ID in the telegram: byte 2 for 0xF6 and 0xD5, byte 5
                // for 0xA5, whose data occupies four bytes starting at index 1.
                if (response[0] == 0xA5)
                {
                    id = 5;
                }

                //Search for free chip-id
                posChipId = GetFreePos(maxChips, chipsIdList);

                //Check if Chip-ID is already available
                chipIdKnown = CheckChipId(maxChips, chipsIdList, response, id);

                //If not already available, add chip-id to learn device!
                if (posChipId >= 0 && !chipIdKnown)
                {
                    switch (response[0])
                    {
                        case 0xF6:
                            if (eep.rorg == 0xF6)
                            {
                                // Keeps only bits 4–5 of byte 6 and writes the result back into
                                // the caller's response array.
                                response[6] = (byte)(response[6] & (byte)0x30);
                                // The masked byte must be 0x30 for func 0x01 or 0x02, or 0x10 for
                                // func 0x03; any func of 0x04 or above is accepted whatever the
                                // bits.
                                if ((eep.rorg == 0xF6) && ((response[6] == 0x30 && (eep.func == 0x01 || eep.func==0x02)) || (response[6] == 0x10 && (eep.func == 0x03)) || (eep.func >= 0x04)))
                                {
                                    for (int i = 0; i < 4; i++)
                                    {
                                        chipsIdList[posChipId].Bytes[i] = response[id + i];
                                    }
                                    chipsIdList[posChipId].Used = true;
                                    eep.rxChannel_v2.chipIDsMustBeTransferred = true;
                                    // Stores an inverted-RPS flag per chip slot, from bit 5 of
                                    // byte 1 (see IsRpsInvertedFlag). dev.rpsInvertedFlags must
                                    // have at least as many entries as the chip list.
                                    dev.rpsInvertedFlags[posChipId] = IsRpsInvertedFlag(response);
                                    result = 1;
                                    break; //Chip-ID successfully learned!
                                }
                                else
                                {
                                    string[] messages = { Resources.error11, "\n", Resources.error30, " 0x", eep.rorg.ToString("X").ToUpper().PadLeft(2, '0'), "-0x", eep.func.ToString("X").ToUpper().PadLeft(2, '0'), "-0x", eep.type.ToString("X").ToUpper().PadLeft(2, '0'), "\n", Resources.error31, "0xF6-XX-XX" };
                                    MessageBox.Show(String.Concat(messages), Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    result = -1;
                                    break;
                                }
                            }
                            // Reached when the telegram's rorg differs from the EEP's; 0 lets
                            // LearnEEPChip keep listening instead of stopping.
                            result = 0;
                            break;

                        case 0xD5:
                            if (eep.rorg == 0xD5)
                            {
                                if (eep.rorg == 0xD5)
                                {
                                    for (int i = 0; i < 4; i++)
                                    {
                                        chipsIdList[posChipId].Bytes[i] = response[id + i];
                                    }
                                    chipsIdList[posChipId].Used = true;
                                    eep.rxChannel_v2.chipIDsMustBeTransferred = true;
                                    result = 1;
                                    break; //Chip-ID successfully learned!
                                }
                                else
                                {
                                    string[] messages = { Resources.error12, "\n", Resources.error30, " 0x", eep.rorg.ToString("X").ToUpper().PadLeft(2, '0'), "-0x", eep.func.ToString("X").ToUpper().PadLeft(2, '0'), "-0x", eep.type.ToString("X").ToUpper().PadLeft(2, '0'), "\n", Resources.error31, " 0xD5-XX-XX" };
                                    MessageBox.Show(String.Concat(messages), Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    result = -1;
                                    break;
                                }
                            }
                            result = 0;
                            break;

                        case 0xA5:
                            if (eep.rorg == 0xA5)
                            {
                                int func = 0;
                                // Func is the top 6 bits of byte 1: 0x08 >> 2 = 0x02.
                                func = response[1] >> 2;

                                int type = 0;
                                // Type is a 7-bit value taken from the low 2 bits of byte 1 and
                                // the top 5 bits of byte 2; see GetEnOceanTypeFromDatagram.
                                type = GetEnOceanTypeFromDatagram(response);

                                // Unlike 0xF6 and 0xD5, a 0xA5 telegram must match both func and
                                // type exactly; a mismatch shows expected and received values and
                                // returns -1.
                                if ((Convert.ToInt32(eep.func) == func) && (Convert.ToInt32(eep.type) == type) && (eep.rorg == 0xA5))
                                {
                                    for (int i = 0; i < 4; i++)
                                    {
                                        chipsIdList[posChipId].Bytes[i] = response[id + i];
                                    }
                                    chipsIdList[posChipId].Used = true;
                                    eep.rxChannel_v2.chipIDsMustBeTransferred = true;
                                    result = 1;
                                    break; //Chip-ID successfully learned!
                                }
                                else
                                {
                                    string[] messages = { Resources.error12, "\n", Resources.error30, " 0x", eep.rorg.ToString("X").ToUpper().PadLeft(2, '0'), "-0x", eep.func.ToString("X").ToUpper().PadLeft(2, '0'), "-0x", eep.type.ToString("X").ToUpper().PadLeft(2, '0'), "\n", Resources.error31, " 0xA5-0x", func.ToString("X").ToUpper().PadLeft(2, '0'), "-0x", type.ToString("X").ToUpper().PadLeft(2, '0') };
                                    MessageBox.Show(String.Concat(messages), Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    result = -1;
                                    break;
                                }
                            }
                            result = 0;
                            break;

                        default:
                            // Any other rorg gets an error listing the EEP values without hex
                            // formatting, and returns -1.
                            object[] parameters = { Resources.error12, "\n", Resources.error30 , eep.rorg, " ", eep.func, " ", eep.type, "\n", Resources.error31, response[0] };
                            MessageBox.Show(String.Concat(parameters), Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            result = -1;
                            break;
                    }
                }
                else
                {
                    //Chip-ID already learned for this channel or another channel of the current device, or no free position
                    result = 1;
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a short response array or a missing channel, is shown to
                // the user and turned into -1.
                MessageBox.Show(Resources.error14 + e.Message, Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                result = -1;
            }

            // 1 also covers an already known ID or a full list, so LearnEEPChip cannot tell these
            // cases from a new ID.
            return result;
        }

        /// <summary>
        /// Check if a received chip id is already stored on the device.
        /// </summary>
        /// <param name="maxChips"></param>
        /// <param name="chipsIdList"></param>
        /// <param name="response"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool CheckChipId(int maxChips, SettingChipID[] chipsIdList, byte[] response, int id)
        {
            bool chipIdKnown = false;

            //Check if Chip-ID is already available
            for (int i = 0; i < maxChips; i++)
            {
                // The 4-byte sender ID at response[id..id+3] is rebuilt on each pass; chipsIdList
                // must have at least maxChips entries.
                byte[] responseChipId = new byte[4] { response[id], response[id + 1], response[id + 2], response[id + 3] };

                // Only slots marked Used take part, so stale bytes in unused slots never cause a
                // match.
                if (chipsIdList[i].Used && AreEqualByteArray(responseChipId, chipsIdList[i].Bytes))
                {
                    chipIdKnown = true;
                    break;
                }
            }
            return chipIdKnown;
        }

        private static SortedList LearnNewDevice(configuration dialog, byte[] response, Settings_v2 settings)
        {
            // Every case, the error case included, sets learning to false, so the learn loop in
            // LearnDeviceChipsId stops after the first new telegram.
            SortedList deviceLearnList = new SortedList();

            switch (response[0])
            {
                case 0xF6:
                    deviceLearnList = GetDevicesByRorgFuncType(dialog, settings, "0xF6", null, null);
                    // 0xF6 and 0xD5 match only on rorg, so every catalogue device with that rorg
                    // is offered.
                    learning = false;
                    break;

                case 0xD5:
                    deviceLearnList = GetDevicesByRorgFuncType(dialog, settings, "0xD5", null, null);
                    learning = false;
                    break;

                case 0xA5:
                    int func = 0;
                    func = response[1] >> 2;

                    int type = 0;
                    type = GetEnOceanTypeFromDatagram(response);

                    // Builds the "0xNN" form used for matching against the catalogue text: func 2
                    // gives "0x2", then Replace turns it into "0x02"; 0x14 stays "0x14".
                    string funcString = string.Format("0x{0:X}", func);
                    if (funcString.Length < 4) funcString = funcString.Replace("x", "x0");

                    string typeString = string.Format("0x{0:X}", type);
                    if (typeString.Length < 4) typeString = typeString.Replace("x", "x0");

                    // Sets a global flag when byte 3 equals 25; this method never resets it.
                    if (response[3] == 25) Constants.IsIntesisDevice = true;

                    // 0xA5 telegrams match on rorg, func and type together.
                    deviceLearnList = GetDevicesByRorgFuncType(dialog, settings, "0xA5", funcString, typeString);
                    learning = false;
                    break;

                default:
                    MessageBox.Show(Resources.error9, Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    learning = false;
                    break;
            }

            return deviceLearnList;
        }

        /// <summary>
        /// Gets the catalogue devices whose EEP implementation matches rorg, func and type.
        /// A null func or type matches any value.
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="settings"></param>
        /// <param name="rorg"></param>
        /// <param name="func"></param>
        /// <param name="type"></param>
        /// <returns>SortedList of DeviceNode keyed by "rorg-func-type#n"</returns>
        private static SortedList GetDevicesByRorgFuncType(configuration dialog, Settings_v2 settings, string rorg, string func, string type)
        {
            // Returns an empty list if nothing matches; an exception stops the scan and returns
            // only the matches collected so far.
            SortedList deviceList = new SortedList();

            try
            {
                // Scans every device of every catalogue group and, within each, every EEP
                // implementation.
                SortedList groupNodes = settings.deviceCatalogue.getListOfDeviceGroupNodes(dialog, true, Constants.xDoc);
                DeviceCatalogue catalogue = new DeviceCatalogue();
                int count = 0;

                foreach (DeviceGroupNode groupNode in groupNodes.Values)
                {
                    foreach (DeviceNode deviceNode in groupNode.ListOfDeviceNodes.Values)
                    {
                        XmlElement deviceXml = deviceNode.DeviceXml;
                        foreach (XmlElement eepImplementation in settings.deviceCatalogue.getListOf_eepImplementations_xml(dialog, deviceNode.DeviceXml).Values)
                        {
                            XmlElement eepXml = eepImplementation;
                            string eepRorg = catalogue.checkAndGet_onlyOneDirectChildWithTagName(ref eepXml, "rorg");
                            string eepFunc = catalogue.checkAndGet_onlyOneDirectChildWithTagName(ref eepXml, "func");
                            string eepType = catalogue.checkAndGet_onlyOneDirectChildWithTagName(ref eepXml, "type");
                            catalogue.checkAndGet_onlyOneDirectChildWithTagName(ref eepXml, "deviceIsEnoActive");

                            // Exact string match after trimming the catalogue text, so the
                            // catalogue must use the same "0xNN" form and letter case as the
                            // caller's strings. A null func or type matches anything.
                            bool matches = eepRorg.Trim().Equals(rorg)
                                && (eepFunc.Trim().Equals(func) || func == null)
                                && (eepType.Trim().Equals(type) || type == null);

                            if (matches)
                            {
                                count++;
                                catalogue.checkAndGet_onlyOneDirectChildWithTagName(ref deviceXml, "name");
                                // count runs across all matches, so keys are unique even when one
                                // device has several matching EEP implementations and appears more
                                // than once. Examples: "0xA5-0x02-0x05#3", or "0xF6-    -    #1"
                                // with four spaces for a null part. SortedList orders by string,
                                // so "#10" sorts before "#2".
                                string key = rorg + "-" + (func == null ? "".PadLeft(4, ' ') : func) + "-" + (type == null ? "".PadLeft(4, ' ') : type) + "#" + count;
                                deviceList.Add(key, deviceNode);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return deviceList;
        }

        /// <summary>
        /// Learn EEP chips id
        /// </summary>
        /// <param name="response"></param>
        /// <param name="eep"></param>
        /// <param name="dev"></param>
        /// <param name="isBidi"></param>
        /// <param name="rowIndex"></param>
        private static void LearnEEPChip(byte[] response, SettingEEP_v2 eep, SettingDevice_v2 dev, bool isBidi, int rowIndex, configuration dialog)
        {
            // Only 0xF6, 0xD5 and 0xA5 telegrams are learned; any other rorg ends learning with an
            // error.
            if (response[0] == 0xF6 || response[0] == 0xD5 || response[0] == 0xA5)
            {
                // For a bidirectional EEP, a single teach-in is sent first over the connection
                // already held by the learn loop.
                if (isBidi)
                {
                    TeachDevice(dialog, eep, dev, false, true, 1);
                }

                // 1: stored or already known; 0: rorg differs from the EEP; -1: mismatch, unknown
                // rorg or exception.
                int teachInState = LearnChipsId(response, eep, dev);

                if (teachInState == 1)
                {
                    // A channel that takes one chip ID stops learning after the first success.
                    if (eep.rxChannel_v2.maxChipIDs == 1)
                    {
                        learning = false;
                    }
                    else
                    {
                        // Checks five slots whatever maxChipIDs is; usedChipFound is set when an
                        // unused slot exists, and learning goes on only then.
                        bool usedChipFound = false;
                        for (int i = 0; i < 5; i++)
                        {
                            if (!eep.rxChannel_v2.chipIDs[i].Used)
                            {
                                usedChipFound = true;
                                break;
                            }
                        }
                        learning = usedChipFound;
                    }

                    // The grid row is refreshed after every result of 1, including an ID that was
                    // already known.
                    dialog.RefreshChipsGrid(rowIndex, true);
                }
                else
                {
                    // A rorg that differs from the EEP (0) keeps listening; an error (-1) stops.
                    if (teachInState < 0) learning = false;
                    else learning = true;
                }
            }
            else
            {
                learning = false;
                MessageBox.Show(Resources.error10, Resources.error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Get next possible position for a chip.
        /// </summary>
        /// <param name="maxChips"></param>
        /// <param name="chipsIdList"></param>
        /// <returns></returns>
        private static int GetFreePos(int maxChips, SettingChipID[] chipsIdList)
        {
            // Returns the index of the first unused slot below maxChips, or -1 when all are used
            // or maxChips is 0 or less.
            int posChipId = -1;

            for (int i = 0; i < maxChips; i++)
            {
                if (!chipsIdList[i].Used)
                {
                    posChipId = i;
                    break;
                }
            }
            return posChipId;
        }

        /// <summary>
        /// Copies origin.Length bytes into destiny, which must be at least as long.
        /// </summary>
        private static void CopyByteArray(byte[] origin, byte[] destiny)
        {
            for (int i = 0; i < origin.Length; i++)
            {
                destiny[i] = origin[i];
            }
        }

        /// <summary>
        /// Compares only the first lastResponse.Length bytes, so response must be at least that
        /// long; extra bytes in response are ignored.
        /// </summary>
        private static bool AreEqualByteArray(byte[] lastResponse, byte[] response)
        {
            for (int i = 0; i < lastResponse.Length; i++)
            {
                if (lastResponse[i] != response[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsTeachInTelegram(byte[] response, string rorg)
        {
            // Looks at byte 1, or at byte 4 when rorg is exactly "A5", without a "0x" prefix.
            byte db0 = response[1];
            if (rorg.Equals("A5"))
            {
                db0 = response[4];
            }
            // db0 >> 4 then % 2 tests bit 4 (0x10): true when that bit is clear, for example for
            // 0x08, and false for 0x18.
            int dataTest = db0 >> 4;

            if ((dataTest % 2) == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Tests bit 5 (0x20) of byte 1: true when that bit is clear. Byte 1 of 0x10 gives true and
        /// 0x30 gives false.
        /// </summary>
        private static bool IsRpsInvertedFlag(byte[] response)
        {
            byte db0 = response[1];
            int dataTest = db0 >> 5;

            if ((dataTest % 2) == 0)
                return true;
            else
                return false;
        }

        private static int GetEnOceanTypeFromDatagram(byte[] response)
        {
            int type = 0;

            // b_buffer holds byte 1 then byte 2 as 16 bits, most significant first; b_type takes 7
            // of them.
            bool[] b_buffer = new bool[16];
            bool[] b_type = new bool[8];

            bool check = false;

            // b_buffer[7 - i] puts bit i of byte 1 at position 7 - i, so index 0 holds bit 7.
            for (int i = 0; i < 8; i++)
            {
                check = (response[1] & (1 << i)) == 0 ? false : true;
                b_buffer[7 - i] = check;
            }

            for (int i = 0; i < 8; i++)
            {
                check = (response[2] & (1 << i)) == 0 ? false : true;
                b_buffer[15 - i] = check;
            }

            // b_type[0..6] = b_buffer[6..12]: bits 1 and 0 of byte 1, then bits 7 to 3 of byte 2;
            // b_type[7] stays false.
            for (int i = 0; i < 7; i++)
            {
                b_type[i] = b_buffer[6 + i];
            }

            // b_type[i] sets bit 8 - i, so b_type[0] becomes bit 8 and b_type[6] bit 2; the shift
            // below moves them to bits 6 and 0.
            for (int i = 0; i < 8; i++)
            {
                if (b_type[i])
                {
                    type = (type | (1 << b_type.Length - i));
                }
            }

            // Result = (byte1 & 0x03) << 5 | (byte2 >> 3). With byte 1 = 0x08 and byte 2 = 0x28,
            // the type is 0 << 5 | 5 = 5.
            type = (type >> 2);
            return type;
        }

        #endregion LearnTeach Staff
    }
}
