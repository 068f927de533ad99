/*
 * Drives teach-in and learning exchanges with the bus interface object dialog.ba, and maps the
 * radio telegrams it receives onto the device, EEP and chip-ID settings model. Teach-in and
 * gateway learning write a 10-byte parameter block, then a command code, then a start, and poll
 * the command status until it is accepted or the retry count runs out. Listening for devices or
 * chips runs a polling loop in diagnosis mode: each spontaneous telegram is acknowledged, and each
 * new one goes either to the catalogue search or to chip storage. The static learning flag is
 * shared by these loops, by the helpers that decide when to stop, and by callers of the Learning
 * property, which can clear it to end a loop.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Xml;
using JaldeLor.Model;
using JaldeLor.Properties;

namespace JaldeLor
{
    public static class LearnTeach
    {
        /// <summary>
        /// Loop-control flag for the listening loops. LearnNewDevice and LearnEEPChip set or clear
        /// it from inside the loop, and code run during Application.DoEvents can clear it through
        /// the Learning setter.
        /// </summary>
        static bool learning;

        // el proceso de aprendizaje se puede parar al learning = false.
        public static bool Learning
        {
            get { return learning; }
            set { learning = value; }
        }
        /// <summary>
        /// Returns the EEPs of the first device whose index equals deviceId, in the enumeration
        /// order of its listOfEEPs_v2. A matching device with no EEPs gives an empty array; no
        /// matching device gives null.
        /// </summary>
        public static SettingEEP_v2[] GetDeviceEEPsArray(int deviceId, Settings_v2 settings)
        {
            foreach (SettingDevice_v2 dev in settings.ListOfDevices_v2.Values)
            {
                if (dev.index == deviceId)
                {
                    int teller = 0;
                    SettingEEP_v2[] arr = new SettingEEP_v2[dev.listOfEEPs_v2.Values.Count];
                    foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                    {
                        arr[teller] = eep; teller++;
                    }
                    return arr;

                }
            }
            return null;
        }

        //Obtengo el primer EEP del dispositivo.
        public static SettingEEP_v2 GetDeviceEEPs(int deviceId, Settings_v2 settings)
        {
            foreach (SettingDevice_v2 dev in settings.ListOfDevices_v2.Values)
            {
                if (dev.index == deviceId)
                {
                    // Returns on the first EEP. If a matching device has no EEPs, the outer loop
                    // goes on, so a later device with the same index can still supply one; null
                    // when none is found.
                    foreach (SettingEEP_v2 eep in dev.listOfEEPs_v2.Values)
                    {
                        return eep;
                    }
                }
            }
            return null;
        }

        //Enseña el dispositivo, mandando un comando TEACH-IN con los parámetros del dispositivo y del EEP seleccionados.
        public static bool TeachDevice(configuration dialog, SettingEEP_v2 eep, SettingDevice_v2 dev, bool useConn, bool isBidi, int teachNumber)
        {
            // Stays true unless a status poll gives up. Write failures return false directly, and
            // after the rounds the value of the last round is returned.
            bool status = true;
            // With useConn false nothing is created or connected here, so dialog.ba must already
            // hold an open connection. LearnEEPChip calls it this way from inside the listening
            // loop, and the connection is not closed afterwards either.
            if (useConn)
            {
                if (dialog.ba == null)
                {
                    dialog.ba = new BusAccess(dialog.Handle, dialog);
                }
                //si no existe conexión
                if (!dialog.ba.connect(dialog))
                {
                    MessageBox.Show(Resources.ResourceManager.GetString("error1"), Resources.ResourceManager.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;

                }
            }

            // Layout of the block: [0] mode, [1] tx channel absolute index, [2..4] rorg/func/type,
            // [5] flags, [6..9] left at zero. Convert.ToByte throws OverflowException for a
            // channel index outside 0..255.
            byte[] dataToSend = new byte[10];
            //Parámetros TEACH-IN base (0x01):
            dataToSend[0] = Constants.MODE_0x01;
            //canal a usar:
            dataToSend[1] = Convert.ToByte(eep.txChannel_v2.absolutIndex);
            //rorg
            dataToSend[2] = eep.rorg;
            //func
            dataToSend[3] = eep.func;
            //type
            dataToSend[4] = eep.type;
            //flags:
            dataToSend[5] = 0x00;
            //el bidireccional debe enviarse bidireccionalmente
            if (isBidi)
            {
                dataToSend[5] = 0x01;
            }

            // The order is fixed: parameters, then the command code, then one start for each teach
            // round; any failed write ends the method with false.
            if (!dialog.ba.write_intObj_parameters(dialog, dataToSend))
            {
                return false;               
            }

            //commando teachIn
            if (!dialog.ba.write_intObj_command(dialog, Constants.WriteTeachIn_cmd))
            {
                return false;
            }

            // One start and one status poll per round. With teachNumber at zero or below no start
            // is sent, and status stays true.
            while (teachNumber > 0)
            {
                //learn
                if (!dialog.ba.write_intObj_start(dialog))
                {
                    return false;
                }

                int counter = 0;
                // Up to five status reads per round, 100 ms apart; the failure line reports the
                // attempt count.
                int counter_max = 5;

                bool finished = false;
                while (!finished)
                {
                    byte intobj_status = 0;
                    //leer estado -> con repeticiones
                    dialog.ba.read_intObj_status(dialog, ref intobj_status);
                    // The status is checked against the same command code that was written, so a
                    // status for another command is not taken as success.
                    if (dialog.ba.intObj_status_isOk(dialog, Constants.WriteTeachIn_cmd, intobj_status))
                    {
                        status = true;
                        finished = true;
                    }
                    else
                    {
                        // Sleep only after a failed read: five failures take about 500 ms and
                        // print "after 5 attempts". The round then ends with status false, but the
                        // next round still runs.
                        System.Threading.Thread.Sleep(100);
                        counter++;
                        if (counter >= counter_max)
                        {
                            dialog.write_stdout_line("Command Teach In failure (after " + counter + " attempts)!");
                            status = false;
                            finished = true;
                        }
                    }
                }

                // status is reassigned in every round, so an early failed round is hidden when a
                // later round succeeds.
                teachNumber--;
            }
            
            // Disconnect only when this call opened the connection, leaving a caller-owned
            // connection open.
            if (useConn)
            {
                if (!dialog.ba.disconnect(dialog))
                {
                    return false;
                }
            }

            return status;
        }

        //A través del notify intObjToHost del KNXENO, el programa capta señales Rx, y coge los chips de los EEPS correspondientes a aprender.
        public static SortedList LearnDeviceChipsId(configuration dialog, SettingEEP_v2 eep, SettingDevice_v2 dev, int rowIndex, bool isBidi, Settings_v2 settings, ref byte[] response, Panel panel, Panel rockerpanel)
        {
            // Stays null until a new telegram is handled. Device learning leaves the catalogue
            // matches from LearnNewDevice here; chip learning leaves an empty list, which only
            // marks that a chip telegram was processed.
            SortedList sortedlist = null;
            // The wait cursor covers connecting and entering diagnosis mode, and is reset before
            // the loop and on every early return.
            Cursor.Current = Cursors.WaitCursor;

            if (dialog.ba == null)
            {
                dialog.ba = new BusAccess(dialog.Handle, dialog);
            }
            //si no existe conexión
            if (!dialog.ba.connect(dialog))
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(Resources.ResourceManager.GetString("error2"), Resources.ResourceManager.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;

            }
            //Start Diagnosis Mode
            if (!dialog.ba.startOrStop_diagnosisMode(dialog, true))
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(Resources.ResourceManager.GetString("error3"), Resources.ResourceManager.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Diagnosis mode could not be started, so the connection opened just above is
                // closed before returning null.
                dialog.ba.disconnect(dialog);
                return null;
            }
                
            // The rocker panel is optional (null allowed). DoEvents below lets both panels paint
            // before the blocking loop starts.
            panel.Visible = true;
            if (rockerpanel != null)
            {
                rockerpanel.Visible = true;
            }
            Application.DoEvents();
            Cursor.Current = Cursors.Default;
            // lastResponse keeps the last acknowledged telegram. The comparison and the copy both
            // run over its fixed 10 bytes, so response is expected to be exactly 10 bytes long.
            byte[] lastResponse = new byte[10];
            byte[] spontStatus = new byte[1];
            // Set to true here, so a stop from an earlier session does not end this loop at once.
            learning = true;
            while (learning)
            {
                // Status and data are read on every pass, but the data is used only when the
                // status byte is 1.
                dialog.ba.read_intObj_spon_status(dialog, ref spontStatus);
                dialog.ba.read_intObj_spon_data(dialog, ref response);
                if (spontStatus[0] == 1)
                {
                    //solo si están los datos diferentes
                    if (!AreEqualByteArray(lastResponse, response))
                    {
                        //aprendizaje devices
                        if (eep == null)
                        {
                            // LearnNewDevice always clears learning, so the loop ends after the
                            // first new telegram.
                            sortedlist = LearnNewDevice(dialog, response, settings);                            
                        }
                        //aprendizaje chips
                        else
                        {
                            LearnEEPChip(response, eep, dev, isBidi, rowIndex, dialog);  
                            // A fresh empty list is the return marker for chip learning.
                            // LearnEEPChip has already written the chip into eep and dev.
                            sortedlist = new System.Collections.SortedList();
                        }
                    }
                    //HEMOS CONTESTADO
                    byte[] spons_status = new byte[1];
                    // The acknowledgement is written for every telegram whose status was 1,
                    // including a repeat of the last one that was ignored above.
                    spons_status[0] = 1;

                    //ACK SPON
                    dialog.ba.write_intObj_spon_ack(dialog, spons_status); 

                    //guardamos el último response para no reenseñar el mismo chip
                    CopyByteArray(response, lastResponse);
                }
                // Roughly 50 ms polling. DoEvents keeps the form responsive and is the point where
                // UI handlers can set Learning to false.
                System.Threading.Thread.Sleep(50);
                Application.DoEvents();
            }
            //desactivamos el Diagnosis Mode
            if (!dialog.ba.startOrStop_diagnosisMode(dialog, false))
            {
                // Failing to leave diagnosis mode is only reported. The method still tries to
                // disconnect and can still return the list.
                MessageBox.Show(Resources.ResourceManager.GetString("error4"), Resources.ResourceManager.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            //si se acepta la desconexión
            if (!dialog.ba.disconnect(dialog))
            {
                // A failed disconnect discards whatever was learned and returns null.
                return null;
            }

            //si no hay problema
            return sortedlist;
        }

        public static bool LearnDeviceJalvirixChipsId(configuration dialog, SettingEEP_v2[] eepList, Panel panel)
        {
            // Becomes true only when at least one EEP receives a chip ID in step 3. A timeout, a
            // failure reply or a stop through Learning all leave it false.
            bool status = false;
            Cursor.Current = Cursors.WaitCursor;

            if (dialog.ba == null)
            {
                dialog.ba = new BusAccess(dialog.Handle, dialog);
            }
            //si no existe conexión
            if (!dialog.ba.connect(dialog))
            {
                MessageBox.Show(Resources.ResourceManager.GetString("error5"), Resources.ResourceManager.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;

            }
            //Start Diagnosis Mode
            if (!dialog.ba.startOrStop_diagnosisMode(dialog, true))
            {
                MessageBox.Show(Resources.ResourceManager.GetString("error3"), Resources.ResourceManager.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                dialog.ba.disconnect(dialog);
                return false;
            }
            Cursor.Current = Cursors.Default;
            // Unlike LearnDeviceChipsId, nothing here waits for the panel to paint; the polling
            // loop below pumps events instead.
            panel.Visible = true;

            //PASO 1: activamos aprendizaje

            //parámetros
            byte[] dataToSend = new byte[10];
            //comando activa aprendizaje
            dataToSend[0] = Constants.MODE_0x01;
            //canal para guardar los chip IDs:
            dataToSend[1] = Convert.ToByte(eepList[0].rxChannel_v2.absolutIndex);

            // Byte 1 takes the rx channel of the first EEP, so eepList must be non-empty and
            // eepList[0].rxChannel_v2 must be set, or the access throws.
            if (!dialog.ba.write_intObj_parameters(dialog, dataToSend))
            {
                return false;
            }

            //comando aprendizaje
            if (!dialog.ba.write_intObj_command(dialog, Constants.LearnGateway_cmd))
            {
                return false;
            }

            //envío comando
            if (!dialog.ba.write_intObj_start(dialog))
            {
                return false;
            }

            //PASO 2: detectamos mensaje para comprobar que va bien el aprendizaje

            int counter = 0;
            // 600 polls with a 100 ms sleep each give about 60 seconds before the error message
            // and a false result.
            int counter_max = 600;

            bool finished = false;
            learning = true;
            // Ends when the status is accepted, when the poll count runs out, or when learning is
            // cleared through the Learning property during DoEvents.
            while (!finished && learning)
            {
                byte intobj_status = 0;
                //leer estado -> con repeticiones
                dialog.ba.read_intObj_status(dialog, ref intobj_status);
                // The reply is read only once the status for the LearnGateway command is accepted.
                // Step 3 runs at most once, because finished is set at the same time.
                if (dialog.ba.intObj_status_isOk(dialog, Constants.LearnGateway_cmd, intobj_status))
                {
                    finished = true;

                    //PASO 3, leer chips:

                    byte[] response = new byte[10];
                    //respuesta
                    dialog.ba.read_intObj_response(dialog, ref response);

                    //CONTESTACIÓN OK?
                    if (response[0] == 0x00 || response[0] == 0xFF)
                    {
                        // A first reply byte of 0x00 or 0xFF is a failure reply, and each has its
                        // own message. No chip is assigned and status stays false.
                        if (response[0] == 0x00)
                        {
                            MessageBox.Show(Resources.ResourceManager.GetString("error6") + Constants.settings.KNXENOdeviceName + Resources.ResourceManager.GetString("error15"),
                                Resources.ResourceManager.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show(Resources.ResourceManager.GetString("error7"), Resources.ResourceManager.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else //ok
                    {
                        // Bytes 1..3 of the reply are shared by all chip IDs, and byte 4+pos gives
                        // the last byte for each successive EEP that has an rx channel. Example:
                        // reply 10 AA BB CC 01 02 … gives AABBCC01 to the first such EEP and
                        // AABBCC02 to the second.
                        int pos = 0;

                        for (int i = 0; i < eepList.Length; i++)
                        {
                            //si tiene canal
                            if (eepList[i].rxChannel_v2 != null)
                            {
                                //si NO se ha pasado de índice por el final del response
                                int id = 4 + pos;
                                // With a 10-byte reply, pos runs from 0 to 5, so at most six
                                // channels are filled. EEPs without an rx channel are skipped and
                                // do not advance pos.
                                if (id >= response.Length)
                                {
                                    break;
                                }
                                //añadimos el chip
                                eepList[i].rxChannel_v2.chipIDs[0].Bytes[0] = response[1];
                                eepList[i].rxChannel_v2.chipIDs[0].Bytes[1] = response[2];
                                eepList[i].rxChannel_v2.chipIDs[0].Bytes[2] = response[3];
                                eepList[i].rxChannel_v2.chipIDs[0].Bytes[3] = response[4 + pos];
                                // Only slot 0 of each channel is written and marked used; the
                                // other slots keep their old contents.
                                eepList[i].rxChannel_v2.chipIDs[0].Used = true;
                                pos++;
                                status = true;
                            }
                        }
                    }
                }
                else
                {
                    // A status that is not yet accepted counts as one attempt; the sleep and event
                    // pump follow.
                    counter++;
                    if (counter >= counter_max)
                    {
                        MessageBox.Show(Resources.ResourceManager.GetString("error8"), Resources.ResourceManager.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        status = false;
                        finished = true;
                    }

                    System.Threading.Thread.Sleep(100);
                    Application.DoEvents();
                }
            }

            //PASO 4: desactivar
            dataToSend[0] = 0x00;
            // Deactivation sends the same block with byte 0 set to 0x00, keeping the rx channel in
            // byte 1, followed by the same command and start sequence as activation.
            if (!dialog.ba.write_intObj_parameters(dialog, dataToSend))
            {
                return false;
            }

            //comando desactivamos aprendizaje
            if (!dialog.ba.write_intObj_command(dialog, Constants.LearnGateway_cmd))
            {
                return false;
            }

            //envío comando
            if (!dialog.ba.write_intObj_start(dialog))
            {
                return false;
            }

            //desactivamos el Diagnosis Mode
            if (!dialog.ba.startOrStop_diagnosisMode(dialog, false))
            {
                // As in LearnDeviceChipsId, this failure is only reported, and the disconnect is
                // still attempted.
                MessageBox.Show(Resources.ResourceManager.GetString("error4"), Resources.ResourceManager.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            //cerramos conexión
            if (!dialog.ba.disconnect(dialog))
            {
                return false;
            }

            // Reached only after deactivation and disconnect succeed, and carries the step 3
            // result.
            return status;
        }

        //A partir de los settings, obtiene los chip IDs de cada dispositivo
        public static ArrayList ImportDeviceChips(Settings_v2 settings)
        {
            // Builds one ImportedDeviceChips row per device, in the order the settings dictionary
            // enumerates them.
            ArrayList al = new ArrayList();

            foreach (SettingDevice_v2 sd in settings.ListOfDevices_v2.Values)
            {
                ImportedDeviceChips idc = new ImportedDeviceChips();
                idc.DeviceId = sd.index;
                idc.DeviceNum = sd.index;
                // Example: index 4 and name "Lamp" give "N05: Lamp"; indexes of 99 and above get
                // three or more digits.
                String deviceName = "N" + (sd.index + 1).ToString().PadLeft(2, '0') + ": " + sd.name;
                idc.DeviceName = deviceName;
                idc.IsActive = sd.knxEnoIsMainlyActive;

                //si es devices, siempre tiene un EEP
                int k = 0;
                
                // Rorg, Func, Type, MaxNumChips and the chip strings are overwritten for each
                // qualifying EEP, so the row keeps the values of the last one.
                foreach (SettingEEP_v2 eep in sd.listOfEEPs_v2.Values)
                {
                    SettingChannel_v2 chipsChannel = null;

                    idc.Rorg = eep.rorg;
                    idc.Func = eep.func;
                    idc.Type = eep.type;
                    // k stays 0 until an EEP with a tx or rx channel has been seen, so the name
                    // header is built from the first such EEP. If earlier EEPs have no channel,
                    // the header is rebuilt for each of them until then.
                    if (k == 0)
                    {
                        //CREAMOS EL TEXTO PARA LA TABLA
                        string rorg = String.Format("{0:X}", eep.rorg);
                        // Single-digit hex values are padded to two digits, for example 0xA5, 0x2,
                        // 0x5 giving "{A5-02-05}".
                        string func = String.Format("{0:X}", eep.func);
                        string type = String.Format("{0:X}", eep.type);

                        //rellenamos a dos dígitos
                        if (rorg.Length < 2)
                            rorg = "0" + rorg;
                        if (func.Length < 2)
                            func = "0" + func;
                        if (type.Length < 2)
                            type = "0" + type;

                        // The localized full name goes on a second line and is cut to its first 62
                        // characters.
                        if (sd.get_originalFullName(Constants.lang).Length > 62)
                        {
                            idc.DeviceName = deviceName + " {" + rorg + "-" + func + "-" + type + "}\n" + sd.get_originalFullName(Constants.lang).Substring(0, 62);
                        }
                        else
                        {
                            idc.DeviceName = deviceName + " {" + rorg + "-" + func + "-" + type + "}\n" + sd.get_originalFullName(Constants.lang);
                        }
                    }

                    //tiene transmisor
                    if (eep.txChannel_v2 != null)
                    {
                        // When an EEP has both channels, the rx channel set below replaces the tx
                        // one as the source of chip IDs.
                        chipsChannel = eep.txChannel_v2;
                        // A tx channel resets k to 1 and each rx channel adds one. At the end k is
                        // 1 plus the rx channels seen from the last tx channel onward, or just the
                        // count of rx channels if no tx channel exists.
                        k = 1;
                    }
                    //tiene receptor
                    if (eep.rxChannel_v2 != null)
                    {
                        chipsChannel = eep.rxChannel_v2;
                        k++;
                    }
                    //SI ES UN ÚNICO EEP, SIEMPRE TIENE CHIP
                    //SI ES MULTIEEP, LOS UNIDIRECCIONALES (TX) NO TIENE CHIP (CHIP SERÍA NULO)
                    if (sd.listOfEEPs_v2.Count <= 1 || eep.rxChannel_v2 != null)
                    {
                        //chips guardados
                        if (chipsChannel != null)
                        {
                            // Reads chipIDs[0] to chipIDs[4] without a bounds check, so the
                            // channel must hold at least five slots.
                            idc.MaxNumChips = chipsChannel.maxChipIDs;
                            //chip 1
                            if (chipsChannel.chipIDs[0].Used)
                            {
                                // Each used slot becomes uppercase hex with two digits per byte,
                                // for example bytes 01 A2 00 FF giving "01A200FF". Unused slots
                                // become empty strings.
                                StringBuilder sb1 = new StringBuilder(chipsChannel.chipIDs[0].Bytes.Length * 2);
                                foreach (byte b in chipsChannel.chipIDs[0].Bytes)
                                    sb1.AppendFormat("{0:X2}", b);
                                idc.ChipID_1 = sb1.ToString();
                            }
                            else
                            {
                                idc.ChipID_1 = string.Empty;
                            }

                            //chip 2
                            if (chipsChannel.chipIDs[1].Used)
                            {
                                StringBuilder sb2 = new StringBuilder(chipsChannel.chipIDs[1].Bytes.Length * 2);
                                foreach (byte b in chipsChannel.chipIDs[1].Bytes)
                                    sb2.AppendFormat("{0:X2}", b);
                                idc.ChipID_2 = sb2.ToString();
                            }
                            else
                            {
                                idc.ChipID_2 = string.Empty;
                            }

                            //chip 3
                            if (chipsChannel.chipIDs[2].Used)
                            {
                                StringBuilder sb3 = new StringBuilder(chipsChannel.chipIDs[2].Bytes.Length * 2);
                                foreach (byte b in chipsChannel.chipIDs[2].Bytes)
                                    sb3.AppendFormat("{0:X2}", b);
                                idc.ChipID_3 = sb3.ToString();
                            }
                            else
                            {
                                idc.ChipID_3 = string.Empty;
                            }
                            //chip 4
                            if (chipsChannel.chipIDs[3].Used)
                            {
                                StringBuilder sb4 = new StringBuilder(chipsChannel.chipIDs[3].Bytes.Length * 2);
                                foreach (byte b in chipsChannel.chipIDs[3].Bytes)
                                    sb4.AppendFormat("{0:X2}", b);
                                idc.ChipID_4 = sb4.ToString();
                            }
                            else
                            {
                                idc.ChipID_4 = string.Empty;
                            }

                            //chip 5
                            if (chipsChannel.chipIDs[4].Used)
                            {
                                StringBuilder sb5 = new StringBuilder(chipsChannel.chipIDs[4].Bytes.Length * 2);
                                foreach (byte b in chipsChannel.chipIDs[4].Bytes)
                                    sb5.AppendFormat("{0:X2}", b);
                                idc.ChipID_5 = sb5.ToString();
                            }
                            else
                            {
                                idc.ChipID_5 = string.Empty;
                            }
                        }
                    }
                }

                //es bidireccional si tiene más de un eep. Si  solo tiene un eep, puede ser transmitter o receptor.
                if (k > 1)
                {
                    // Example: a single EEP with both tx and rx channels ends with k equal to 2,
                    // so the device is shown as bidirectional; one with only one channel ends with
                    // k equal to 1.
                    idc.IsUnidirectional = false;
                }
                else
                {
                    idc.IsUnidirectional = true;
                }

                al.Add(idc);
            }

            return al;
        }

        /// <summary>
        /// Stores a chip ID from a received telegram into the first free rx slot of eep. It returns
        /// 1 when a chip is stored, and also when nothing needs storing. It returns 0 when the
        /// telegram's rorg differs from the EEP's, which the caller ignores, and -1 after showing
        /// an error.
        /// </summary>
        public static int LearnChipsId(byte[] response, SettingEEP_v2 eep, SettingDevice_v2 dev)
        {
            try
            {
                // Any exception, including an EEP with no rx channel, is caught below and turned
                // into a message and -1.
                SettingChipID[] chipsIdList = eep.rxChannel_v2.chipIDs;
                int maxChips = eep.rxChannel_v2.maxChipIDs;

                int freePos = -1;
                bool isChipRepeat = false;

                // Offset in response where the chip ID bytes start: 2 for RPS and 1BS telegrams, 5
                // for 4BS telegrams.
                int id = 2;
                //FOUR BS:
                if (response[0] == Constants.FOUR_BS)
                {
                    id = 5;
                }

                //Buscamos una posición no usada para guardar el chipId
                freePos = GetFreePos(maxChips, chipsIdList);
                
                //Comprobamos si el chipId es el mismo que alguno de los que tenemos guardados
                isChipRepeat = CheckChipId(maxChips, chipsIdList, response, id);

                // With no free slot among the first maxChips, or with a chip already stored,
                // nothing is written and the method falls through to return 1.
                if (freePos >= 0 && !isChipRepeat)
                {
                    switch (response[0])
                    {
                        //RPS
                        case Constants.RPS:
                            // Byte 6 is masked to 0x30 in the caller's own buffer, which the
                            // listening loop then copies as the last telegram. Example: 0x35
                            // becomes 0x30, which is accepted for func 0x01 or 0x02; 0x10 is
                            // accepted only for func 0x03; func 0x04 and above accept any value.
                            if (eep.rorg == Constants.RPS)
                            {
                                //Arregla el problema del TFSB para saber cual es el de encender y apagar
                                response[6] &= 0x30;
                                if (eep.rorg == Constants.RPS)
                                {
                                    if ((response[6] == 0X30 && (eep.func == 0X01 || eep.func == 0X02))
                                        || (response[6] == 0X10 && (eep.func == 0X03))
                                        || (eep.func >= 0X04))
                                    {
                                        for (int i = 0; i < SettingChipID.BytesPerChipID; i++)
                                        {
                                            chipsIdList[freePos].Bytes[i] = response[i + id];
                                        }
                                        chipsIdList[freePos].Used = true;
                                        eep.rxChannel_v2.chipIDsMustBeTransferred = true;
                                        // The inverted flag is stored at the same index as the
                                        // chip slot, so dev.rpsInvertedFlags must be at least as
                                        // long as the slot list.
                                        dev.rpsInvertedFlags[freePos] = IsRpsInvertedFlag(response);
                                        return 1;
                                    }
                                    //CHIP NO VALIDO PARA EEP
                                    else
                                    {
                                        MessageBox.Show(Resources.ResourceManager.GetString("error11") + "\n"
                                        + Resources.ResourceManager.GetString("error30") + " 0x" + (eep.rorg.ToString("X").ToUpper().PadLeft(2, '0')) + "-0x" + (eep.func.ToString("X").ToUpper().PadLeft(2, '0')) + "-0x" +
                                        (eep.type.ToString("X").ToUpper().PadLeft(2, '0')) + "\n" +
                                        Resources.ResourceManager.GetString("error31") + "0xF6-XX-XX", Resources.ResourceManager.GetString("error"),
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return -1;
                                    }
                                }
                            }
                            // RPS telegram for an EEP of another rorg: nothing is stored and the
                            // caller keeps listening.
                            return 0;
                        //ONE_BS
                        case Constants.ONE_BS:
                            if (eep.rorg == Constants.ONE_BS)
                            {
                                if (eep.rorg == Constants.ONE_BS)
                                {
                                    // A 1BS telegram is accepted for any 1BS EEP, without checking
                                    // func or type.
                                    for (int i = 0; i < SettingChipID.BytesPerChipID; i++)
                                    {
                                        chipsIdList[freePos].Bytes[i] = response[i + id];
                                    }
                                    chipsIdList[freePos].Used = true;
                                    eep.rxChannel_v2.chipIDsMustBeTransferred = true;
                                    return 1;
                                }
                                //CHIP NO VALIDO PARA EEP
                                else
                                {
                                    MessageBox.Show(Resources.ResourceManager.GetString("error12") + "\n"
                                        + Resources.ResourceManager.GetString("error30") + " 0x" + (eep.rorg.ToString("X").ToUpper().PadLeft(2, '0')) + "-0x" + (eep.func.ToString("X").ToUpper().PadLeft(2, '0')) + "-0x" +
                                        (eep.type.ToString("X").ToUpper().PadLeft(2, '0')) + "\n" +
                                        Resources.ResourceManager.GetString("error31") + " 0xD5-XX-XX", Resources.ResourceManager.GetString("error"),
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return -1;
                                }
                            }
                            return 0;
                        //FOUR_BS
                        case Constants.FOUR_BS:
                            if (eep.rorg == Constants.FOUR_BS)
                            {
                                int func = 0;
                                //BYTE 1 - 8 BITS -> 6 FUNC, 0-1 EMPTY
                                func = response[1] >> 2;              
                                int littleType = 0;

                                littleType = GetEnOceanTypeFromDatagram(response);
                                // Both func and type must match the EEP. The error message shows
                                // the expected and received triples side by side.
                                if (Convert.ToInt32(eep.func) == func &&
                                    Convert.ToInt32(eep.type) == littleType &&
                                    eep.rorg == Constants.FOUR_BS)
                                {
                                    for (int i = 0; i < SettingChipID.BytesPerChipID; i++)
                                    {
                                        chipsIdList[freePos].Bytes[i] = response[i + id];
                                    }
                                    chipsIdList[freePos].Used = true;
                                    eep.rxChannel_v2.chipIDsMustBeTransferred = true;
                                    
                                    return 1;
                                }
                                //CHIP NO VALIDO PARA EEP
                                else
                                {
                                    MessageBox.Show(Resources.ResourceManager.GetString("error12") + "\n"
                                        + Resources.ResourceManager.GetString("error30") + " 0x" + (eep.rorg.ToString("X").ToUpper().PadLeft(2, '0')) + "-0x" + (eep.func.ToString("X").ToUpper().PadLeft(2, '0')) + "-0x" +
                                        (eep.type.ToString("X").ToUpper().PadLeft(2, '0')) + "\n" +
                                        Resources.ResourceManager.GetString("error31") + " 0xA5-0x" + func.ToString("X").ToUpper().PadLeft(2,'0') + "-0x" + littleType.ToString("X").ToUpper().PadLeft(2, '0'),
                                        Resources.ResourceManager.GetString("error"),
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return -1;
                                }
                            }
                            return 0;
                        //ERROR_MANAGEMENT
                        default:
                            // A telegram rorg outside RPS, 1BS and 4BS is reported with decimal
                            // values and rejected.
                            MessageBox.Show(Resources.ResourceManager.GetString("error12") + "\n"
                                  + Resources.ResourceManager.GetString("error30") + eep.rorg + " " + eep.func + " " + eep.type + "\n" +
                                  Resources.ResourceManager.GetString("error31") + response[0], Resources.ResourceManager.GetString("error"),
                                      MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return -1;
                    }
                }
                // Reached only when no slot was free or the chip was already known. Callers treat
                // it like a success.
                return 1;
            }
            catch (Exception e)
            {
                MessageBox.Show(Resources.ResourceManager.GetString("error14") + e.Message, Resources.ResourceManager.GetString("error"),MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return -1;
        }

        /// <summary>
        /// Returns true when the four bytes response[id..id+3] equal any used slot below maxChips.
        /// Unused slots are never compared, so their stale bytes cannot count as a match.
        /// </summary>
        public static bool CheckChipId( int maxChips, SettingChipID[] chipsIdList, byte[] response, int id)
        {
            bool isChipRepeat = false;
            for (int i = 0; i < maxChips; i++)
            {
                byte[] chipId = new byte[SettingChipID.BytesPerChipID];
                chipId[0] = response[id];
                chipId[1] = response[id + 1];
                chipId[2] = response[id + 2];
                chipId[3] = response[id + 3];
                if (chipsIdList[i].Used)
                {
                    if (AreEqualByteArray(chipId, chipsIdList[i].Bytes))
                    {
                        isChipRepeat = true;
                        break;
                    }
                }
            }
            return isChipRepeat;
        }

        /// <summary>
        /// Every branch clears learning, so device learning stops after the first distinct
        /// telegram, whether or not any catalogue entry matches.
        /// </summary>
        private static SortedList LearnNewDevice(configuration dialog, byte[] response, Settings_v2 settings)
        {
            SortedList sortedlist = new System.Collections.SortedList();
            switch (response[0])
            {
                // For RPS and 1BS only the rorg is searched; func and type are passed as null,
                // which matches any value.
                case Constants.RPS: //RPS    
                    sortedlist = GetDevicesByRorgFuncType(dialog, settings, "0xF6", null, null);
                    learning = false;
                    break;
                case Constants.ONE_BS: //1BS
                    sortedlist = GetDevicesByRorgFuncType(dialog, settings, "0xD5", null, null);
                    learning = false;
                    break;
                case Constants.FOUR_BS: //4BS
                    //obtenemos los datos del datagrama
                    //FUNC
                    int funcInt = 0;
                    //BYTE 1 - 8 BITS -> 6 FUNC, 0-1 EMPTY
                    funcInt = response[1] >> 2;

                    //TYPE
                    int typeInt = 0;
                    // 4BS telegrams carry func and type in bytes 1 and 2, so the search can be
                    // narrowed to the full triple.
                    typeInt = GetEnOceanTypeFromDatagram(response);

                    //convert to string
                    string func = string.Format("0x{0:X}", funcInt);
                    // Pads to two hex digits so the text matches the catalogue format: "0x5"
                    // becomes "0x05", while "0x12" is left as is.
                    if (func.Length < 4)
                    {
                        func = func.Replace("x", "x0");
                    }
                    string type = string.Format("0x{0:X}", typeInt);
                    if (type.Length < 4)
                    {
                        type = type.Replace("x", "x0");
                    }

                    // Sets a global flag in Constants for later code to read; nothing else in this
                    // method depends on it.
                    if (response[3] == 25)
                    {
                        Constants.IsJalvirixDevice = true;
                    }
                           
                    //obtenemos un lista ordenada de los dispositivos con rorg func type coincidentes
                    sortedlist = GetDevicesByRorgFuncType(dialog, settings, "0xA5", func, type);
                    learning = false;
                    break;
                //ERROR
                default:
                    // Unknown rorg: the message is shown and an empty list is returned.
                    MessageBox.Show(Resources.ResourceManager.GetString("error9"), Resources.ResourceManager.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    learning = false;
                    break;
            }
            return sortedlist;
        }

        /// <summary>
        /// Searches the device catalogue for EEP implementations whose rorg text equals rorg
        /// exactly after trimming, for example "0xA5". A null func or type matches anything.
        /// Results are keyed by string, each key pointing to the matching device node.
        /// </summary>
        private static SortedList GetDevicesByRorgFuncType(configuration dialog, Settings_v2 settings, string rorg, string func, string type)
        {
            SortedList sortedlist = new SortedList();
            int index = 0;
            try
            {
                //obtenemos un listado de todos los dispositivos con rorg, func y type que queramos
                
                SortedList grouplist = settings.deviceCatalogue.getListOfDeviceGroupNodes(dialog, true, Constants.xDoc);
                DeviceCatalogue dc = new DeviceCatalogue();

                //por cada nodo en catálogo
                foreach (DeviceGroupNode dgn in grouplist.Values)
                {
                    foreach (DeviceNode dn in dgn.ListOfDeviceNodes.Values)
                    {
                        XmlElement deviceDescription = dn.DeviceXml;


                        //cojo todos los eeps de cada device
                        //puede haber eeps a los que no corresponda.
                        foreach (XmlElement storeDeviceXml in settings.deviceCatalogue.getListOf_eepImplementations_xml(dialog, dn.DeviceXml).Values)
                        {
                            // The child values are compared as plain text, so the catalogue must
                            // use the same "0x" plus uppercase two-digit format as the search
                            // strings.
                            XmlElement eepImplementationX = storeDeviceXml;

                            //obtenemos los registros
                            string rorgval = dc.checkAndGet_onlyOneDirectChildWithTagName(ref eepImplementationX,"rorg");
                            string funcval = dc.checkAndGet_onlyOneDirectChildWithTagName(ref eepImplementationX, "func");
                            string typeval = dc.checkAndGet_onlyOneDirectChildWithTagName(ref eepImplementationX, "type");
                            string isEnoActiveVal = dc.checkAndGet_onlyOneDirectChildWithTagName(ref eepImplementationX, "deviceIsEnoActive");


                            //el rorg tiene que coincidir obligatoriamente
                            if (rorgval.Trim().Equals(rorg))
                            {
                                // A device with several matching implementations is added once for
                                // each of them.
                                if ((funcval.Trim().Equals(func) || func == null) &&
                                     (typeval.Trim().Equals(type) || type == null))
                                {
                                        index++;
                                        string name = dc.checkAndGet_onlyOneDirectChildWithTagName(ref deviceDescription, "name");

                                        // The running index makes every key unique. Example: the
                                        // first RPS match gets "0xF6-    -    #1", and four spaces
                                        // stand in for a null func or type.
                                        sortedlist.Add(rorg + "-" + (func == null ? "".PadLeft(4, ' ') : func) + "-" + (type == null ? "".PadLeft(4, ' ') : type) + "#" + index, dn);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the search, and the matches collected so far are returned.
                index = 0;
                index++;
            }
            return sortedlist;
        }

        //aprendemos el chip del dispositivo EEP actual comprobando el RORG, FUNC y TYPE del frame de respuesta
        private static void LearnEEPChip(byte[] response, SettingEEP_v2 eep, SettingDevice_v2 dev, bool isBidi, int rowIndex, configuration dialog)
        {
            // Only RPS, 1BS and 4BS telegrams are handled; any other rorg stops learning with a
            // message.
            if (response[0] == Constants.RPS | response[0] == Constants.ONE_BS | response[0] == Constants.FOUR_BS)
            {
                //TEACH IN DE NUEVO (PARA BIDI SI NO LA ID NO APRENDE BIEN)
                if (isBidi)
                {
                    // For a bidirectional EEP, one teach-in round is sent again over the already
                    // open connection before the chip is stored.
                    TeachDevice(dialog, eep, dev, false, true, 1);
                }

                //guardar los chip Ids
                int learnResult = LearnChipsId(response, eep, dev);

                //aprendido correctamente
                if (learnResult == 1)
                {
                    //parar el aprendizaje
                    if (eep.rxChannel_v2.maxChipIDs == 1)
                    {
                        // A channel holding a single chip stops learning as soon as it succeeds.
                        learning = false;
                    }
                    else
                    {
                        bool freeSlotLeft = false;
                        // Otherwise learning goes on while any of the CHIPIDS_PER_RX_CHANNEL slots
                        // is still unused.
                        for (int i = 0; i < Constants.CHIPIDS_PER_RX_CHANNEL; i++)
                        {
                            if (!eep.rxChannel_v2.chipIDs[i].Used)
                            {
                                freeSlotLeft = true;
                                break;
                            }
                        }

                        learning = freeSlotLeft;
                    }
                    // The chips grid row is refreshed after each success, including when nothing
                    // new was stored.
                    dialog.RefreshChipsGrid(rowIndex, true);
                }
                //error con lectura del chip
                else if (learnResult < 0)
                {
                    // Rejected chip or exception: the message has already been shown, so learning
                    // stops.
                    learning = false;
                }
                else
                {
                    // Result 0 (telegram of another rorg): keep listening for the right one.
                    learning = true;
                }
            }
            else
            {
                learning = false;
                MessageBox.Show(Resources.ResourceManager.GetString("error10"), Resources.ResourceManager.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        //obtenemos una posición libre en el vector de chipIds
        private static int GetFreePos(int maxChips, SettingChipID[] chipsIdList)
        {
            // Returns the first unused index below maxChips, or -1 when all are used or maxChips
            // is zero or below.
            int freePos = -1;
            for (int i = 0; i < maxChips; i++)
            {
                if (!chipsIdList[i].Used)
                {
                    freePos = i;
                    break;
                }
            }
            return freePos;
        }

        private static void CopyByteArray(byte[] origin, byte[] destiny)
        {
            // Copies origin.Length bytes, so destiny must be at least as long as origin.
            for (int i = 0; i < origin.Length; i++)
            {
                destiny[i] = origin[i];
            }
        }
        private static bool AreEqualByteArray(byte[] lastResponse, byte[] response)
        {
            // Compares only over the length of the first array, so the second must be at least as
            // long, and any extra bytes in it are ignored.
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
            // Tests bit 4 (0x10) of byte 1, or of byte 4 when rorg is "A5", and returns true when
            // that bit is clear. For example, 0x08 gives true and 0x18 gives false.
            byte b = response[1];
            if (rorg.Equals("A5"))
            {
                b = response[4];
            }
            return (b >> 4) % 2 == 0;
        }

        /// <summary>
        /// Returns true when bit 5 (0x20) of byte 1 is clear. For example, 0x10 gives true and 0x30
        /// gives false.
        /// </summary>
        private static bool IsRpsInvertedFlag(byte[] response)
        {
            //flags of one byte
            byte b = response[1];

            //shift to D0
            //return D0 flag = true para invertir
            return (b >> 5) % 2 == 0;
        }

        //obtenemos el TYPE del datagrama 4BS a partir de los bytes 1 y 2
        private static int GetEnOceanTypeFromDatagram(byte[] response)
        {
            // Puts the bits of bytes 1 and 2 into one MSB-first array, then takes array positions
            // 6 to 12 as a 7-bit type.
            int type = 0;
            bool[] bits = new bool[16];
            bool[] typeBits = new bool[8];
            for (int i = 0; i < 8; i++)
            {
                // bits[0] is the most significant bit of byte 1, and bits[8..15] hold byte 2, most
                // significant bit first.
                bits[7 - i] = (response[1] & (1 << i)) != 0;
            }
            for (int i = 0; i < 8; i++)
            {
                bits[15 - i] = (response[2] & (1 << i)) != 0;
            }
            // Only seven bits are taken: the low two bits of byte 1 and the top five of byte 2.
            // typeBits[7] stays false.
            for (int i = 0; i < 7; i++)
            {
                typeBits[i] = bits[6 + i];
            }
            for (int i = 0; i < 8; i++)
            {
                if (typeBits[i])
                {
                    // Shifts run from 8 down to 2 and are brought to 6 down to 0 by the final
                    // shift, so the result equals ((byte1 & 0x03) << 5) | (byte2 >> 3).
                    type |= 1 << (typeBits.Length - i);
                }
            }
            // Example: bytes 0x08 and 0x28 give type 5, while bytes 0x09 and 0x28 give 0x25.
            type >>= 2;
            return type;
        }
    }

}
