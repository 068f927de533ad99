/*
 * Opens a device-management session to the configured device, checks the device's identity, and
 * then exchanges commands with it through properties of interface object 4. A command is three
 * writes in order: the command code to property 201, ten parameter bytes to 202 and a 1 to 203.
 * After that, the status in property 204 is polled and decoded by the status helpers, while
 * responses and spontaneous data come back through properties 205 to 208. This object keeps the
 * connection flag and the diagnosis-mode flag, and the read and write helpers call Connect again
 * whenever the connection flag is clear. Most failures end as a false return value, and some also
 * show a message box.
 */
using JaldeLor.Model;
using JaldeLor.Properties;
using EIBA.Hawk.Types;
using EIBA.Hawk.Utils;
using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecHawk;
using EIBA.Interop.EtecFwk;
using System;
using System.Windows.Forms;

namespace JaldeLor
{
    /// <summary>
    /// Holds one session together with the flags that track it; every public method takes the
    /// configuration dialog for logging, data-type lookup or its timer.
    /// </summary>
    public class BusAccess
    {
        /// <summary>
        /// Session used by every read and write helper; it is created in connect through dialog.ba
        /// and connected again by the helpers when deviceManagementIsConnected is false.
        /// </summary>
        EIBA.Hawk.Utils.DeviceManagement deviceManagement;
        /// <summary>
        /// Window handle that is passed to the DeviceManagement constructor.
        /// </summary>
        private IntPtr Handle;

        /// <summary>
        /// Set after a successful Connect and cleared by a failed identity check, by disconnect, or
        /// by a failed write, so that connect does not open a second session.
        /// </summary>
        private bool deviceManagementIsConnected = false;
        /// <summary>
        /// Last diagnosis-mode state the device confirmed; startOrStop_diagnosisMode returns early
        /// when asked for the state already recorded here.
        /// </summary>
        private bool diagnosisModeIsStarted = false;
        /// <summary>
        /// Nothing in this class sets it back to false, so it is public and other code must clear
        /// it before connect can leave its wait loop.
        /// </summary>
        public bool waitForKNXENOreseting = false;

        /// <summary>
        /// Both branches store the same handle, so the dialog only has to be non-null for its ba
        /// field to be read.
        /// </summary>
        public BusAccess(IntPtr handle, configuration dialog)
        {
            if (dialog.ba != null)
            {
                this.Handle = handle;
                return;
            }
            this.Handle = handle;
        }

        /// <summary>
        /// Returns true at once when already connected. Otherwise it waits out a pending reset,
        /// builds and connects a session, and runs three CompareProperty checks. If any of these
        /// throws, the flag is cleared, the session is disconnected and false is returned.
        /// </summary>
        public bool connect(configuration dialog)
        {
            try
            {
                if (!deviceManagementIsConnected)
                {
                    // Keeps the UI thread pumping messages so an event handler can clear the flag;
                    // the loop has no timeout.
                    while (waitForKNXENOreseting)
                    {
                        Application.DoEvents();
                    }

                    dialog.write_stdout_line(Resources.text1);

                    // A new session object is built each time a connection is opened.
                    dialog.ba.deviceManagement = new DeviceManagement(Handle, Constants._theDevice, false, false, uint.MaxValue);

                    // might throw exception, but no host return value can be used, since COM OM object is used.
                    this.deviceManagement.Connect();
                    deviceManagementIsConnected = true;

                    // check device, which is currently connected
                    try
                    {
                        // Identity values from the configured device's application program feed
                        // the three checks below.
                        IDevice device = Constants._theDevice;
                        IApplicationProgram ap = device.ApplicationProgram;
                        int manu_ID = ((IManufacturer)ap.Manufacturer).ID;
                        int deviceType = ap.DeviceType;
                        int deviceVersion = ap.Version;

                        byte[] comparisonValue = new byte[2];
                        // Big-endian split of the manufacturer ID: 0x1234 gives {0x12, 0x34}.
                        comparisonValue[0] = (byte)((manu_ID >> 8) & 0xFF);
                        comparisonValue[1] = (byte)(manu_ID & 0x00FF);

                        // A full mask makes every bit of both bytes count in the comparison.
                        byte[] mask = new byte[2] { 0xFF, 0xFF };

                        // ID of Deviceobject = 0
                        // PropertyID of manufacture = 12, datatype is counted in words
                        deviceManagement.CompareProperty(0, 12, EibPropertyDataTypes.UnsignedInt16, 1, 1, comparisonValue, mask);

   
                        // check hardware type and version

                        comparisonValue = new byte[1] { 0x01 };
                        mask = new byte[1] { 0xFF };

                        // Object 3, property 5 is compared with the single byte 0x01 under a full
                        // mask; if any CompareProperty call throws, the inner catch handles it.
                        deviceManagement.CompareProperty(3, 5, EibPropertyDataTypes.Control, 1, 1, comparisonValue, mask);

                        // PropertyID of Device type = 13, datatype is counted in words
                        // JaldeLor = 0x0003 <= object index: interface object of plugin
                        comparisonValue = new byte[5] { (byte)((manu_ID >> 8) & 0xFF),  //MSB Manufacture
                                                        (byte)(manu_ID & 0x00FF),  //LSB Manu
                                                        (byte)((deviceType >> 8) & 0xFF),  //MSB Product code
                                                        (byte)(deviceType & 0x00FF),  //LSB Product
                                                        (byte)(deviceVersion & 0x00FF)};  //LSB Version
        
                        // Only the low byte of the version is compared, so version 0x0121 with
                        // manufacturer 0x0083 and type 0x0102 gives {0x00, 0x83, 0x01, 0x02,
                        // 0x21}.
                        mask = new byte[5] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

                        deviceManagement.CompareProperty(3, 13, EibPropertyDataTypes.Generic05, 1, 1, comparisonValue, mask);

                        // Reached only when all three comparisons returned without throwing.
                        return true;
                    }
                    catch (System.Exception exc)
                    {
                        // Every path out of this catch clears the flag and calls Disconnect.
                        deviceManagementIsConnected = false;
                        // This one code, found as text in the exception message, gets an extra
                        // message box; every other identity failure returns false without a
                        // message.
                        if (exc.Message.ToString().Contains("0xC0042B09"))
                        {
                            String error = Resources.text1;
                            String message = Resources.text101.Replace("{#}", "\n");
                            MessageBox.Show(message, error, MessageBoxButtons.OK, MessageBoxIcon.Error);

                            deviceManagement.Disconnect();
                            return false;
                        }
                        deviceManagement.Disconnect();
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (System.Exception eexc)
            {
                // An exception whose message equals the error19 resource is counted as success and
                // marks the session as connected.
                if (eexc.Message.Equals(Resources.error19))
                {
                    deviceManagementIsConnected = true;
                    return true;
                }
                // The {#} placeholders become newlines, and three detail lines are then appended,
                // each on its own indented line.
                String message2 = Resources.text2.Replace("{#}", "\n");
                message2 = message2 + "\r\n  " + Resources.text3;
                message2 = message2 + "\r\n  " + Resources.text4;
                message2 = message2 + "\r\n  " + Resources.text5;
                String error2 = Resources.text1;
                MessageBox.Show(message2, error2, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The null check covers a failure that happens before a session exists.
                if (deviceManagement != null)
                {
                    deviceManagement.Disconnect();
                }

                return false;
            }
        }

        /// <summary>
        /// Closes and disposes the session only when connected; when not connected it just returns
        /// true. If Disconnect or Dispose throws, the flag stays set and a message box is shown.
        /// </summary>
        public bool disconnect(configuration dialog)
        {
            try
            {
                if (deviceManagementIsConnected)
                {
                    dialog.write_stdout_line(Resources.text6);
                    deviceManagement.Disconnect();
                    deviceManagement.Dispose();
                    deviceManagementIsConnected = false;
                }

                return true;
            }
            catch (System.Exception)
            {
                String message2 = Resources.text7.Replace("{#}", "\n");
                message2 = message2 + "\r\n  " + Resources.text8;
                message2 = message2 + "\r\n  " + Resources.text9;
                message2 = message2 + "\r\n  " + Resources.text10;
                String error2 = Resources.text6;
                MessageBox.Show(message2, error2, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

        }

        public bool restartDevice(configuration dialog)
        {
            try {
                return true;
            }
            catch
            {
                String message2 = Resources.text11.Replace("{#}", "\n");
                message2 = message2 + "\r\n  " + Resources.text8;
                message2 = message2 + "\r\n  " + Resources.text9;
                message2 = message2 + "\r\n  " + Resources.text10;
                String error2 = Resources.text12;
                MessageBox.Show(message2, error2, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }
        }


        /// <summary>
        /// Writes element 1 (count 1) of a property with the WriteEnable option, connecting first
        /// when the flag is clear. A write exception shows a message box, clears the flag and
        /// returns false.
        /// </summary>
        public bool write_interfaceObject (IDevice _theDevice, byte objectIndex, byte propertyID, EibPropertyDataTypes dataType, byte[] data)
         {
            if (!deviceManagementIsConnected) 
            {
                deviceManagement.Connect();
                deviceManagementIsConnected = true;
            }

            UInt16 startElement = 1;  //all elements
            UInt16 numberOfElements = 1;  //all elements
            // The mask is as long as data with every bit set, so every byte of the value is
            // written.
            byte[] mask = new byte[data.Length];
            for (int i = 0; i < mask.Length; i++)
                mask[i] = 255;
            
            uint sizeDataType = PropertyDescription.GetByteCountOfPropertyDataType(dataType);
          

            try
            {
                // last parameter is WriteOptions
                // 0x00 = Default
                // 0x01 = WriteEnable
                // 0x02 = WriteVerify

                deviceManagement.WriteProperty(objectIndex, propertyID, dataType, startElement, numberOfElements, data, mask, WRITE_OPTIONS.WriteEnable);
            }
            catch (System.Exception)
            {
                String message2 = Resources.text2.Replace("{#}", "\n");
                message2 = message2 + "\r\n  " + Resources.text8;
                message2 = message2 + "\r\n  " + Resources.text9;
                message2 = message2 + "\r\n  " + Resources.text10;
                String error2 = Resources.text1;
                MessageBox.Show(message2, error2, MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Clearing the flag makes the next read or write call Connect again.
                deviceManagementIsConnected = false;

                return false;
            }

             return true;
         }

        /// <summary>
        /// First write of a command: the one-byte code goes to property 201, with the data type
        /// chosen by the dialog from the byte length.
        /// </summary>
        public bool write_intObj_command(configuration dialog, byte command)
        {
            try
            {
                byte[] data = new byte[] { command };
                EibPropertyDataTypes dataType = dialog.getDataType_from_length(data.Length);
                return write_interfaceObject(Constants._theDevice, 4, 201, dataType, data);
            }
            catch { return false; }
        }

        /// <summary>
        /// Second write: the block is always ten bytes, so shorter input is zero-padded and longer
        /// input truncated; {5, 6} becomes {5, 6, 0, 0, 0, 0, 0, 0, 0, 0}. Null input throws and
        /// the catch returns false.
        /// </summary>
        public bool write_intObj_parameters(configuration dialog, byte[] parameters)
        {
            try
            {
                byte[] data = new byte[10];
                int th_nr;
                if (parameters.Length < 10)
                {
                    for (th_nr = 0; th_nr < parameters.Length; th_nr++)
                    {
                        data[th_nr] = parameters[th_nr]; 
                    }                
                }
                else
                {
                    for (th_nr = 0; th_nr < 10; th_nr++)
                    {
                        data[th_nr] = parameters[th_nr];
                    }                            
                }
                
                EibPropertyDataTypes dataType = dialog.getDataType_from_length(data.Length);
                return write_interfaceObject(Constants._theDevice, 4, 202, dataType, data);
            }
            catch { return false; }
        }

        /// <summary>
        /// Last write of the sequence, a single 1 to property 203; startOrStop_diagnosisMode makes
        /// the three writes in this order and then polls property 204.
        /// </summary>
        public bool write_intObj_start(configuration dialog)
        {
            try
            {
                byte[] data = new byte[] { 1 };
                EibPropertyDataTypes dataType = dialog.getDataType_from_length(data.Length);
                return write_interfaceObject(Constants._theDevice, 4, 203, dataType, data);
            }
            catch { return false; }
        }

        /// <summary>
        /// The array returned by ReadProperty replaces readData. Any exception, including one from
        /// a reconnect, yields false and leaves readData unchanged.
        /// </summary>
        public bool read_interfaceObject(IDevice _theDevice, byte objectIndex, byte propertyID, EibPropertyDataTypes dataType, ref byte [] readData)
        {
            try
            {
                if (!deviceManagementIsConnected)
                {
                    deviceManagement.Connect();
                    deviceManagementIsConnected = true;
                }

                UInt16 startElement = 1;  //all elements
                UInt16 numberOfElements = 1;  //all elements

                uint sizeDataType = PropertyDescription.GetByteCountOfPropertyDataType(dataType);

                readData = deviceManagement.ReadProperty(objectIndex, propertyID, dataType, startElement, numberOfElements, sizeDataType);

                return true;
            }
           
            catch {
                return false;
            }
        }

        /// <summary>
        /// A failed read leaves readData empty, so indexing it throws and the catch returns false
        /// with status untouched.
        /// </summary>
        public bool read_intObj_status(configuration dialog, ref byte status)
        {
            try
            {
                EibPropertyDataTypes dataType = dialog.getDataType_from_length(1);
                byte[] readData = new byte[0];
                bool answerbool = this.read_interfaceObject(Constants._theDevice, 4, 204, dataType, ref readData);
                status = readData[0];
                return answerbool;
            }
            catch { return false; }
        }

        /// <summary>
        /// Ten-byte read of property 205; response keeps its old contents when the read fails.
        /// </summary>
        public bool read_intObj_response(configuration dialog, ref byte[] response)
        {
            try
            {
                EibPropertyDataTypes dataType = dialog.getDataType_from_length(10);
                return this.read_interfaceObject(Constants._theDevice, 4, 205, dataType, ref response);
            }
            catch { return false; }
        }

        /// <summary>
        /// Same pattern as the response read, here for property 206.
        /// </summary>
        public bool read_intObj_spon_data(configuration dialog, ref byte[] response)
        {
            try
            {
                EibPropertyDataTypes dataType = dialog.getDataType_from_length(10);
                return this.read_interfaceObject(Constants._theDevice, 4, 206, dataType, ref response);
            }
            catch { return false; }
        }

        /// <summary>
        /// One-byte read of property 207.
        /// </summary>
        public bool read_intObj_spon_status(configuration dialog, ref byte[] response)
        {
            try
            {
                EibPropertyDataTypes dataType = dialog.getDataType_from_length(1);
                return this.read_interfaceObject(Constants._theDevice, 4, 207, dataType, ref response);
            }
            catch { return false; }
        }

        /// <summary>
        /// One-byte read of property 208, the same property that write_intObj_spon_ack writes.
        /// </summary>
        public bool read_intObj_spon_ack(configuration dialog, ref byte[] response)
        {
            try
            {
                EibPropertyDataTypes dataType = dialog.getDataType_from_length(1);
                return this.read_interfaceObject(Constants._theDevice, 4, 208, dataType, ref response);
            }
            catch { return false; }
        }

        /// <summary>
        /// Writes to property 208, with the data type chosen from the length of ack.
        /// </summary>
        public bool write_intObj_spon_ack(configuration dialog, byte[] ack)
        {
            try
            {
                EibPropertyDataTypes dataType = dialog.getDataType_from_length(ack.Length);
                return write_interfaceObject(Constants._theDevice, 4, 208, dataType, ack);
            }
            catch { return false; }
        }

        /// <summary>
        /// In the status byte, the top two bits are a state and the low six bits echo the command
        /// code. Status 0x26 for command 0x26 gives true, while 0x66 (state bits 01) gives false.
        /// </summary>
        public bool intObj_status_isOk(configuration dialog, byte command, byte command_status)
        {
            byte status_ok = (byte)(command_status & 0b11000000); //extract the first two bits from command_status
            bool answerbool_ok = false;
            if (status_ok == 0)
            {
                answerbool_ok = true;
            }

            byte command_code_in_status = (byte)(command_status & 0b00111111); //extract the last 6 bits from command_status

            bool answerbool_code = false;
            if (command_code_in_status == command)
            {
                answerbool_code = true;
            }

            return (answerbool_ok & answerbool_code);
        }

        /// <summary>
        /// State bits 01, which is 64 after masking, together with a matching code count as busy;
        /// for example 0x66 for command 0x26.
        /// </summary>
        public bool intObj_status_isBusy(configuration dialog, byte command, byte command_status)
        {
            byte status_busy = (byte)(command_status & 0b11000000); //extract the first two bits from command_status
            bool answerbool_ok = false;
            if (status_busy == 64)
            {
                answerbool_ok = true;
            }

            byte command_code_in_status = (byte)(command_status & 0b00111111); //extract the last 6 bits from command_status

            bool answerbool_code = false;
            if (command_code_in_status == command)
            {
                answerbool_code = true;
            }

            return (answerbool_ok & answerbool_code);
        }

        /// <summary>
        /// True for anything neither ok nor busy, which includes state bits 10 or 11 and any status
        /// whose low six bits name another command.
        /// </summary>
        public bool intObj_status_isNok(configuration dialog, byte command, byte command_status)
        {
            if (!intObj_status_isOk(dialog, command, command_status)  && !intObj_status_isBusy(dialog, command, command_status) )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true at once if the requested state is already recorded. Otherwise it makes the
        /// three command writes, with parameter byte 0 set to 0 to start or 1 to stop, and then
        /// polls the status.
        /// </summary>
        public bool startOrStop_diagnosisMode(configuration dialog, bool start)
        {
            if (start == diagnosisModeIsStarted)
            {
                return true;
            }

            // A failed write returns before any polling and leaves diagnosisModeIsStarted
            // unchanged.
            if (!write_intObj_command(dialog, Constants.StartStopDiagnosisMode_cmd)) return false;

            byte[] parameters = new byte[10];
            if (start)
                parameters[0] = 0;
            else
                parameters[0] = 1;
            bool answerbool = false;
            bool confirmation = false;

            if (!write_intObj_parameters(dialog, parameters)) return false;

            if (!write_intObj_start(dialog)) return false;

            // Polls up to 5 times, 100 ms apart so that a gateway busy for a moment can finish.
            // A failed read leaves status 0, which never matches 38.
            int counter = 0;
            while (confirmation == false)
            {
                byte command_status = 0;
                read_intObj_status(dialog, ref command_status);
                if (intObj_status_isOk(dialog, Constants.StartStopDiagnosisMode_cmd, command_status))
                {
                    answerbool = true;
                    confirmation = true;
                }
                else 
                {
                    System.Threading.Thread.Sleep(100);
                    counter = counter + 1;
                    if (counter >= 5)
                    {
                        String param;
                        if (start)
                        {
                            param = Resources.text14;
                        }
                        else
                        {
                            param = Resources.text15;
                        }

                        // When this branch runs, the counter is 5, and that value is printed in
                        // the log line.
                        dialog.write_stdout_line("Command " + "\"" + param + Resources.text16 + counter + Resources.text17);
                        answerbool = false;
                        confirmation = true;
                    }
                }
            }

            // A stop counts as confirmed only if restartDevice on dialog.ba also returns true.
            if (!start && !dialog.ba.restartDevice(dialog))
            {
                answerbool = false;
            }

            if (answerbool == true)
            {
                if (start)
                {
                    diagnosisModeIsStarted = true;
                }
                else
                {
                    diagnosisModeIsStarted = false;
                    // After a confirmed stop, the dialog's timer is started and
                    // waitForKNXENOreseting is set, so the next connect waits in its DoEvents loop
                    // until the flag is cleared.
                    dialog.waitKNXENOreset.Enabled = true;
                    dialog.waitKNXENOreset.Start();
                    dialog.waitKNXENOreset.Tag = Resources.text13;
                    waitForKNXENOreseting = true;
                }
            }

             return answerbool;
        }
      

    }

   

}
