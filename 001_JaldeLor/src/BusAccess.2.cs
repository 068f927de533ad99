/*
 * Drives a bus device through an EIBA DeviceManagement connection. connect first checks that the
 * attached device reports the expected manufacturer, interface version and program identity. The
 * read and write helpers then exchange single property values with interface object 4. A command
 * follows a fixed order: a command byte to property 201, a ten-byte parameter block to 202, a
 * start byte to 203, then polling of the one-byte status in 204, whose top two bits give ok or
 * busy and whose low six bits echo the command. All methods share deviceManagementIsConnected: the
 * helpers connect on demand when it is false, and a failed write clears it. After a stop,
 * startOrStop_diagnosisMode raises waitForKNXENOreseting, which makes a later connect wait.
 */
using System;
using System.Windows.Forms;

using JaldeLor.Properties;

using EIBA.Interop.EtecFwk;
using EIBA.Interop.EtecDOM;
using EIBA.Interop.EtecHawk;

using EIBA.Hawk.Types;
using EIBA.Hawk.Utils;


namespace JaldeLor
{
    public class BusAccess
    {
        /// <summary>
        /// Set only after DeviceManagement.Connect returns. The read and write helpers test it to
        /// connect on demand, a failed write or failed identity check clears it, and disconnect
        /// only tears down when it is true.
        /// </summary>
        private bool deviceManagementIsConnected = false;
        /// <summary>
        /// startOrStop_diagnosisMode compares the requested state with this and returns true
        /// without bus traffic when they match; it changes only after the device reports the
        /// command as done.
        /// </summary>
        private bool diagnosisModeIsStarted = false;

        private DeviceManagement deviceManagement;
        /// <summary>
        /// Window handle passed to the DeviceManagement constructor in connect.
        /// </summary>
        private IntPtr Handle;


        /// <summary>
        /// While this is true, connect spins on Application.DoEvents and sends nothing, so it must
        /// be set back to false before a connect can proceed. startOrStop_diagnosisMode sets it
        /// after a successful stop.
        /// </summary>
        public bool waitForKNXENOreseting = false;

        /// <summary>
        /// Only records the window handle; no connection is made until connect is called.
        /// </summary>
        public BusAccess(IntPtr handle, configuration dialog)
        {
            if (dialog.ba != null)
            {
                Handle = handle;
                return;
            }
            Handle = handle;
        }

        /// <summary>
        /// Returns true when a connection already exists, without checking again, or when one was
        /// just made and the device passed all three identity checks; returns false otherwise.
        /// </summary>
        public bool connect(configuration dialog)
        {
            try
            {
                if (!deviceManagementIsConnected)
                {
                    // Holds the caller while a reset is pending after a diagnosis stop; DoEvents
                    // keeps window messages flowing so the flag can be cleared.
                    while (waitForKNXENOreseting)
                    {
                        Application.DoEvents();
                    }


                    dialog.write_stdout_line(Resources.text1);

                    // The new instance is stored through dialog.ba, while the Connect below uses
                    // this object's field, so the two calls rely on dialog.ba referring to this
                    // object.
                    dialog.ba.deviceManagement = new DeviceManagement(Handle, Constants._theDevice, false, false, uint.MaxValue);
                    deviceManagement.Connect();
                    // Set before the identity checks, so that a failing check can clear it again
                    // in the inner catch and disconnect.
                    deviceManagementIsConnected = true;


                    try
                    {
                        IDevice _theDevice = Constants._theDevice;
                        IApplicationProgram program = _theDevice.ApplicationProgram;
                        int manufacturerID = program.Manufacturer.ID;
                        int deviceType = program.DeviceType;
                        int version = program.Version;

                        // The manufacturer ID goes big-endian into two bytes, e.g. 0x1234 gives
                        // {0x12, 0x34}; the 0xFF mask makes every bit count in the comparison.
                        byte[] expectedManufacturer = new byte[] { (byte)((manufacturerID >> 8) & 0xFF), (byte)(manufacturerID & 0x00FF) };
                        byte[] mask = new byte[] { 0xFF, 0xFF };
                        // The results of CompareProperty are not inspected, so only an exception
                        // from one of these calls stops the method from returning true.
                        deviceManagement.CompareProperty(0, 12, EibPropertyDataTypes.PDT_GENERIC_02, 1, 1, expectedManufacturer, mask);

                        byte[] expectedDeviceEMIVersion = new byte[] { 0x01 };
                        byte[] maskEMIVersion = new byte[] { 0xFF };
                        // Object 3, property 5 must hold the single byte 0x01.
                        deviceManagement.CompareProperty(3, 5, EibPropertyDataTypes.PDT_GENERIC_01, 1, 1, expectedDeviceEMIVersion, maskEMIVersion);

                        // Five-byte identity for object 3, property 13: manufacturer ID high and
                        // low, device type high and low, then only the low byte of the program
                        // version. E.g. manufacturer 0x1234, type 0x0A01 and version 0x0112 give
                        // {0x12, 0x34, 0x0A, 0x01, 0x12}.
                        byte[] expectedByteArray = new byte[5];
                        byte[] mask_allValid = new byte[]{ 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
                        expectedByteArray[0] = (byte)((manufacturerID >> 8) & 0xFF);
                        expectedByteArray[1] = (byte)(manufacturerID & 0x00FF);
                        expectedByteArray[2] = (byte)((deviceType >> 8) & 0xFF);
                        expectedByteArray[3] = (byte)(deviceType & 0x00FF);
                        expectedByteArray[4] = (byte)(version & 0xFF);
                        deviceManagement.CompareProperty(3, 13, EibPropertyDataTypes.PDT_FUNCTION, 1, 1, expectedByteArray, mask_allValid);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Any failed check leaves the device disconnected and the method returns
                        // false. Only a message containing that one error code gets a dialog;
                        // other failures return without one.
                        deviceManagementIsConnected = false;
                        if (ex.Message.ToString().Contains("0xC0042B09"))
                        {
                            string caption = Resources.text1;
                            // Each "{#}" marker in the resource text becomes a line break.
                            string message = Resources.text101.Replace(@"{#}", "\n");
                            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            deviceManagement.Disconnect();
                            return false;
                        }
                        else
                        {
                            deviceManagement.Disconnect();
                            return false;
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // An exception whose message equals Resources.error19 is treated as a connection
                // that already exists, so the flag is set and connect succeeds.
                if (ex.Message.Equals(Resources.error19))
                {
                    deviceManagementIsConnected = true;
                    return true;
                }
                else
                {
                    // Any other failure while creating or connecting shows a four-line error
                    // dialog, and disconnects only if an instance was assigned.
                    string message = Resources.text2.Replace(@"{#}", "\n");
                    message += "\r\n  " + Resources.text3;
                    message += "\r\n  " + Resources.text4;
                    message += "\r\n  " + Resources.text5;
                    string caption = Resources.text1;

                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    if (deviceManagement != null) deviceManagement.Disconnect();
                    return false;

                }
            }
        }

        /// <summary>
        /// Tears down only an active connection: Disconnect, then Dispose, then clear the flag, so
        /// a later connect builds a new DeviceManagement. With nothing connected it returns true
        /// with no bus traffic. An exception shows an error dialog and returns false, leaving the
        /// flag as it was.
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
            catch (Exception)
            {
                string message = Resources.text7.Replace(@"{#}", "\n");
                message += "\r\n  " + Resources.text8;
                message += "\r\n  " + Resources.text9;
                message += "\r\n  " + Resources.text10;

                string caption = Resources.text6;
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }


        public bool restartDevice(configuration dialog)
        {
               try
                {
                return true;
            }
            catch
            {
                string message = Resources.text11.Replace(@"{#}", "\n");
                message += "\r\n  " + Resources.text8;
                message += "\r\n  " + Resources.text9;
                message += "\r\n  " + Resources.text10;

                string caption = Resources.text12;
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;

            }
        }


        /// <summary>
        /// Writes one element (start index 1, count 1) of the property with every data bit
        /// compared, connecting first if needed. A write error shows a dialog, clears the connected
        /// flag so the next call reconnects, and returns false. An exception from the on-demand
        /// Connect is not caught here and reaches the caller.
        /// </summary>
        public bool write_interfaceObject(IDevice _theDevice, byte objectIndex, byte propertyID, EibPropertyDataTypes dataType, byte[] data)
        {
            
            if (!deviceManagementIsConnected)
            {
                deviceManagement.Connect();
                deviceManagementIsConnected = true;
            }
            
            ushort startIndex = 1;
            ushort numberOfObjects = 1;
            // The mask length follows the data, e.g. a ten-byte parameter block gets ten 0xFF
            // bytes.
            byte[] comparisonMask = new byte[data.Length];
            for (int i = 0; i < comparisonMask.Length; i++)
            {
                comparisonMask[i] = 0xFF;
            }
            
            uint dataByteCount = PropertyDescription.GetByteCountOfPropertyDataType(dataType);

            try
            {

                deviceManagement.WriteProperty(objectIndex, propertyID, dataType, startIndex, numberOfObjects, data, comparisonMask, WRITE_OPTIONS.SET);

            }
            catch (Exception)
            {
                string message = Resources.text2.Replace(@"{#}", "\n");
                message += "\r\n  " + Resources.text8;
                message += "\r\n  " + Resources.text9;
                message += "\r\n  " + Resources.text10;

                string caption = Resources.text1;
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                deviceManagementIsConnected = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the command byte to property 201 of object 4, the first step of a command
        /// sequence. Any exception, including one from an on-demand connect, yields false.
        /// </summary>
        public bool write_intObj_command(configuration dialog, byte command)
        {
            try
            {
                byte[] data = new byte[1] { command };

                EibPropertyDataTypes dataType = dialog.getDataType_from_length(data.Length);
                return write_interfaceObject(Constants._theDevice, 4, 201, dataType, data);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Always sends exactly ten bytes to property 202: shorter input is zero-padded and longer
        /// input is cut, e.g. {0x01, 0x02} goes out as 0x01, 0x02 and eight zeros. Null input
        /// throws inside the try and gives false.
        /// </summary>
        public bool write_intObj_parameters(configuration dialog, byte[] parameters)
        {
            try
            {
                byte[] data = new byte[10];
                if (parameters.Length < 10)
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        data[i] = parameters[i];
                    }
                }
                else
                {
                    for (int i = 0; i < 10; i++)
                    {
                        data[i] = parameters[i];
                    }
                }

                EibPropertyDataTypes dataType = dialog.getDataType_from_length(data.Length);
                return write_interfaceObject(Constants._theDevice, 4, 202, dataType, data);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes 0x01 to property 203, which starts the command whose code and parameters were
        /// written before.
        /// </summary>
        public bool write_intObj_start(configuration dialog)
        {
            try
            {
                byte[] data = new byte[1] {0x01};

                EibPropertyDataTypes dataType = dialog.getDataType_from_length(data.Length);
                return write_interfaceObject(Constants._theDevice, 4, 203, dataType, data);
            }
            catch
            {
                return false;
            }
        }



        /// <summary>
        /// Reads one element of the property, sized by the data type's byte count, into readData.
        /// On any failure it returns false and readData keeps its earlier value.
        /// </summary>
        public bool read_interfaceObject(IDevice _theDevice, byte objectIndex, byte propertyID, EibPropertyDataTypes dataType, ref byte[] readData)
        {
            try
            {
                if (!deviceManagementIsConnected)
                {
                    deviceManagement.Connect();
                    deviceManagementIsConnected = true;
                }

                ushort startIndex = 1;
                ushort numberOfObjects = 1;


                uint dataByteCount = PropertyDescription.GetByteCountOfPropertyDataType(dataType);
                readData = deviceManagement.ReadProperty(objectIndex, propertyID, dataType, startIndex, numberOfObjects, dataByteCount);
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Reads the one-byte status from property 204 into status. If the read fails, readData
        /// stays empty, indexing it throws, and the method returns false with status unchanged.
        /// </summary>
        public bool read_intObj_status(configuration dialog, ref byte status)
        {
            try
            {
                byte[] readData = new byte[0];
                EibPropertyDataTypes dataType = dialog.getDataType_from_length(1);

                bool isOk = read_interfaceObject(Constants._theDevice, 4, 204, dataType, ref readData);

                status = readData[0];

                return isOk;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the ten-byte response from property 205 into response.
        /// </summary>
        public bool read_intObj_response(configuration dialog, ref byte[] response)
        {
            try
            {
                EibPropertyDataTypes dataType = dialog.getDataType_from_length(10);
                bool isOk = read_interfaceObject(Constants._theDevice, 4, 205, dataType, ref response);
                return isOk;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This reader, the next two and write_intObj_spon_ack use object 4, properties 206 (ten
        /// bytes), 207 and 208 (one byte each); 208 is both read and written.
        /// </summary>
        public bool read_intObj_spon_data(configuration dialog, ref byte[] response)
        {
            try
            {
                EibPropertyDataTypes dataType = dialog.getDataType_from_length(10);
                bool result = this.read_interfaceObject(Constants._theDevice, 4, 206, dataType, ref response);
                return result;
            }
            catch
            {
            }
            return false;
        }

        public bool read_intObj_spon_status(configuration dialog, ref byte[] response)
        {
            try
            {
                EibPropertyDataTypes dataType = dialog.getDataType_from_length(1);
                bool result = this.read_interfaceObject(Constants._theDevice, 4, 207, dataType, ref response);
                return result;
            }
            catch
            {
            }
            return false;
        }

        public bool read_intObj_spon_ack(configuration dialog, ref byte[] response)
        {
            try
            {
                EibPropertyDataTypes dataType = dialog.getDataType_from_length(1);
                bool result = this.read_interfaceObject(Constants._theDevice, 4, 208, dataType, ref response);
                return result;
            }
            catch
            {
            }
            return false;
        }



        /// <summary>
        /// The data type follows ack.Length, so the caller decides how many bytes are written to
        /// property 208.
        /// </summary>
        public bool write_intObj_spon_ack(configuration dialog, byte[] ack)
        {
            try
            {
                EibPropertyDataTypes eibPropertyDataTypes = dialog.getDataType_from_length(ack.Length);
                bool result = this.write_interfaceObject(Constants._theDevice, 4, 208, eibPropertyDataTypes, ack);
                return result;
            }
            catch
            {
            }
            return false;
        }


        /// <summary>
        /// In the status byte, the top two bits (mask 0xC0) must be 0 for ok and the low six bits
        /// (mask 0x3F) must echo the command. For command 0x26, status 0x26 is ok, 0x66 is busy,
        /// and 0xA6 or 0x25 is neither.
        /// </summary>
        public bool intObj_status_isOk(configuration dialog, byte command, byte command_status)
        {
            byte mask_status = (byte)(command_status & 0xC0);
            bool status_isOk = false;
            if (mask_status == 0)
            {
                status_isOk = true;
            }

            byte mask_command = (byte)(command_status & 0x3F);
            bool command_isDone = false;
            if (mask_command == command)
            {
                command_isDone = true;
            }

            return status_isOk && command_isDone;
        }

        /// <summary>
        /// Busy means the top two bits are exactly 01 (0x40) while the low six bits echo the
        /// command.
        /// </summary>
        public bool intObj_status_isBusy(configuration dialog, byte command, byte command_status)
        {
            byte mask_status = (byte)(command_status & 0xC0);
            bool status_isBusy = false;
            if (mask_status == 0x40)
            {
                status_isBusy = true;
            }

            byte mask_command = (byte)(command_status & 0x3F);
            bool command_isDone = false;
            if (mask_command == command)
            {
                command_isDone = true;
            }

            return status_isBusy && command_isDone;
        }



        /// <summary>
        /// True for any status that is neither ok nor busy for this command, including one whose
        /// low bits echo a different command.
        /// </summary>
        public bool intObj_status_isNok(configuration dialog, byte command, byte command_status)
        {
            if (!intObj_status_isOk(dialog, command, command_status) && !intObj_status_isBusy(dialog, command, command_status)) 
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Runs command 0x26 with parameter byte 0 set to 0x00 to start or 0x01 to stop, then polls
        /// the status. Returns true at once if the mode is already in the requested state, and
        /// false if any write fails or the status never turns ok.
        /// </summary>
        public bool startOrStop_diagnosisMode(configuration dialog, bool start)
        {
            if (start == diagnosisModeIsStarted) return true;
            else
            {
                if (write_intObj_command(dialog, 0x26))
                {
                    byte[] pars = new byte[10];
                    if (start) pars[0] = 0x00;
                    else pars[0] = 0x01;

                    bool isFinished = false;
                    bool isOk = false;
                    if (!write_intObj_parameters(dialog, pars)) return false;
                    else if (!write_intObj_start(dialog)) return false;
                    else
                    {
                        int count = 0;
                        // Polls the status up to five times, 100 ms apart so that a gateway busy
                        // for a moment can finish.
                        while (!isFinished)
                        {
                            byte status = 0;
                            // A failed read leaves status at 0, whose low bits never match 0x26,
                            // so it counts as a failed attempt. Busy counts as failed too; only ok
                            // ends the loop early.
                            read_intObj_status(dialog, ref status);
                            if (intObj_status_isOk(dialog, 0x26, status))
                            {
                                isOk = true;
                                isFinished = true;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(100);
                                count++;
                                if (count >= 5) 
                                {
                                    string cmd = "";
                                    if (start) cmd = Resources.text14;
                                    else cmd = Resources.text15;
                                    // Logs the number of attempts made before giving up.
                                    dialog.write_stdout_line("Command \"" + cmd + Resources.text16 + count + Resources.text17); 
                                    isOk = false;
                                    isFinished = true;     
                                
                                }
                            }
                        }


                        // A stop also calls restartDevice, and its failure turns the result into
                        // false.
                        if (!start)
                        {
                            if (!dialog.ba.restartDevice(dialog)) isOk = false;
                        }

                        // only after the write operation goes ok can the flag for the diagnostic state change
                        if (isOk)
                            {
                                if (start) diagnosisModeIsStarted = true;
                                else
                                {
                                    diagnosisModeIsStarted = false;
                                    // After a successful stop, the dialog's waitKNXENOreset timer
                                    // is started and waitForKNXENOreseting is raised, holding off
                                    // connect until the flag is cleared.
                                    dialog.waitKNXENOreset.Enabled = true;
                                    dialog.waitKNXENOreset.Start();
                                    dialog.waitKNXENOreset.Tag = Resources.text13;
                                    waitForKNXENOreseting = true;
                                }
                            }


                        return isOk;
                        
                    }
                }
                else return false;
            }
        }

    }
}
