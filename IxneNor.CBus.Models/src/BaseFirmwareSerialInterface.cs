/*
 * Runs request-and-reply exchanges with a firmware device over a serial port and leaves the
 * device-specific parts to derived classes. Each waiting Send method empties the shared line
 * buffer and its own result dictionary, then creates and opens a port and hooks one DataReceived
 * handler. It writes the command through an abstract hook, polls a completeness check until a
 * deadline, and closes the port in finally. The handlers run on the port's event thread: they join
 * incoming text into complete CRLF lines and pass them to an abstract Process method, which fills
 * the dictionary the Send method is polling. The bootloader and restart methods only write and
 * close. Errors are logged and turned into null, false or a DeviceResponse value rather than
 * thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace IxneNor.CBus.Models
{
    public abstract class BaseFirmwareSerialInterface : BaseModel, IFirmwareSerialInterface
    {
        /// <summary>
        /// Holds the text received after the last CRLF, carried over to the next DataReceived
        /// event; every handler shares this one field, which is why each Send method empties it
        /// before opening a port.
        /// </summary>
        private string buffer = string.Empty;

        /// <summary>
        /// SendNccIdentifyCommand treats this text as a rejection when it appears as a key of the
        /// NCC identify dictionary.
        /// </summary>
        public const string InvalidCommand = "COMMAND NOT VALID";
        /// <summary>
        /// Every handler splits received text on this two-character sequence, so reply text is
        /// parsed only once its CRLF has arrived.
        /// </summary>
        private const string lineterminator = "\r\n";
        /// <summary>
        /// Hooks a derived class supplies: building an unopened port from the settings below,
        /// writing each command, and parsing complete lines into the matching raw dictionary.
        /// </summary>
        protected abstract SerialPort CreateSerialPort(string portid);
        protected abstract void ProcessControlledItemInformationResponse(string[] values);
        protected abstract void ProcessControlledItemUpdateResponse(string[] values);
        protected abstract void ProcessDeviceStatusResponse(string[] values);
        protected abstract void ProcessIdResponse(string[] values);
        protected abstract void ProcessNccIdResponse(string[] values);
        protected abstract void ProcessNccUpdateResponse(string[] values);
        protected abstract void SendDeviceSpecificBootLoaderCommand(SerialPort port);
        protected abstract void SendDeviceSpecificControlledItemInformationCommand(SerialPort port, int controlleditemid);
        protected abstract void SendDeviceSpecificControlledItemUpdateCommand(SerialPort port, int controlleditemid);
        protected abstract void SendDeviceSpecificIdCommand(SerialPort port);
        protected abstract void SendDeviceSpecificNccIdCommand(SerialPort port);
        protected abstract void SendDeviceSpecificNccUpdateCommand(SerialPort port);
        protected abstract void SendDeviceSpecificStatusCommand(SerialPort port);
        protected abstract void SendDeviceSpecificRestartCommand(SerialPort port);

        /// <summary>
        /// Results of each exchange, keyed by reply text; they are ConcurrentDictionary because the
        /// Process hooks write from the port's event thread while a Send method reads them in its
        /// polling loop. The identify, status and information Send methods return the field itself,
        /// so its contents change when the next call clears it.
        /// </summary>
        protected ConcurrentDictionary<string, string> rawchannelupdatevalues = new();
        protected ConcurrentDictionary<string, string> rawcontrollediteminfovalues = new();
        protected ConcurrentDictionary<string, string> rawdevicestatusvalues = new();
        protected ConcurrentDictionary<string, string> rawidentifyvalues = new();
        protected ConcurrentDictionary<string, string> rawnccidentifyvalues = new();
        protected ConcurrentDictionary<string, string> rawnccupdatevalues = new();

        /// <summary>
        /// Serial settings read by the derived CreateSerialPort; the defaults give 9600 baud, 8
        /// data bits, no parity, one stop bit and no handshaking.
        /// </summary>
        public int BaudRate { get; set; } = 9600;
        public int ControlledItemCount { get; set; } = 0;
        public int DataBits { get; set; } = 8;
        public Parity Parity { get; set; } = Parity.None;
        public Handshake Handshake { get; set; } = Handshake.None;
        public StopBits StopBits { get; set; } = StopBits.One;

        /// <summary>
        /// Appends whatever the port holds to the buffer and, once a CRLF is present, passes every
        /// complete line to the information parser while keeping the unterminated tail. For the
        /// buffer "A\r\nB\r\nC" the split gives A, B and C: C stays buffered and A and B are
        /// parsed; for "A\r\n" the tail is empty and only A is parsed. Exceptions, including those
        /// thrown by the parser, are logged and not rethrown, so the waiting Send method sees no
        /// new keys and runs to its deadline.
        /// </summary>
        protected virtual void ControlledItemInformationCommandDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Only SerialPort senders are handled; any other sender is ignored.
                var port = sender as SerialPort;

                if (port == null)
                {
                    return;
                }

                var read = port.ReadExisting();

                buffer += read;

                // Without a terminator the text is a partial line, so it stays buffered until a
                // later event completes it.
                if (!buffer.Contains(lineterminator))
                {
                    return;
                }

                var data = buffer.Split(new string[] { lineterminator }, StringSplitOptions.None);

                // Because a CRLF is present, the split has at least two elements; the last one is
                // the text after the final CRLF, empty when the buffer ended on one, and it
                // becomes the new buffer.
                buffer = data[data.Length - 1];

                var lines = new string[data.Length - 1];

                Array.Copy(data, lines, data.Length - 1);

                ProcessControlledItemInformationResponse(lines);
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Uses the same line framing as the information handler and feeds the update parser, which
        /// fills the dictionary SendControlledItemUpdateCommand polls.
        /// </summary>
        protected virtual void ControlledItemUpdateCommandDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                var port = sender as SerialPort;

                if (port == null)
                {
                    return;
                }

                var read = port.ReadExisting();

                buffer += read;

                if (!buffer.Contains(lineterminator))
                {
                    return;
                }

                var data = buffer.Split(new string[] { lineterminator }, StringSplitOptions.None);

                buffer = data[data.Length - 1];

                var lines = new string[data.Length - 1];

                Array.Copy(data, lines, data.Length - 1);

                ProcessControlledItemUpdateResponse(lines);
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Base completeness rule shared by all six checks: the dictionary is non-null and holds at
        /// least one entry, so a single parsed line ends the wait unless a derived class overrides
        /// the check to require specific keys; the item id is passed only for overrides to use.
        /// </summary>
        protected virtual bool HaveFullControlledItemInformationResponse(IDictionary<string, string> received, int controlleditemid)
        {
            return (received != null) && (received.Any());
        }

        protected virtual bool HaveFullControlledItemUpdateResponse(IDictionary<string, string> received, int controlleditemid)
        {
            return (received != null) && (received.Any());
        }

        protected virtual bool HaveFullDeviceStatusResponse(IDictionary<string, string> received)
        {
            return (received != null) && (received.Any());
        }

        protected virtual bool HaveFullIdResponse(IDictionary<string, string> received)
        {
            return (received != null) && (received.Any());
        }

        protected virtual bool HaveFullNccIdResponse(IDictionary<string, string> received)
        {
            return (received != null) && (received.Any());
        }

        protected virtual bool HaveFullNccUpdateResponse(IDictionary<string, string> received)
        {
            return (received != null) && (received.Any());
        }

        /// <summary>
        /// Hooked by SendIdentifyCommand; passes complete lines to the ID parser using the same
        /// CRLF framing.
        /// </summary>
        protected virtual void IdCommandDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                var port = sender as SerialPort;

                if (port == null)
                {
                    return;
                }

                var read = port.ReadExisting();

                buffer += read;

                if (!buffer.Contains(lineterminator))
                {
                    return;
                }

                var data = buffer.Split(new string[] { lineterminator }, StringSplitOptions.None);

                buffer = data[data.Length - 1];

                var lines = new string[data.Length - 1];

                Array.Copy(data, lines, data.Length - 1);

                ProcessIdResponse(lines);
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Hooked by SendNccIdentifyCommand; feeds the NCC identify parser.
        /// </summary>
        protected virtual void NccIdCommandDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                var port = sender as SerialPort;

                if (port == null)
                {
                    return;
                }

                var read = port.ReadExisting();

                buffer += read;

                if (!buffer.Contains(lineterminator))
                {
                    return;
                }

                var data = buffer.Split(new string[] { lineterminator }, StringSplitOptions.None);

                buffer = data[data.Length - 1];

                var lines = new string[data.Length - 1];

                Array.Copy(data, lines, data.Length - 1);

                ProcessNccIdResponse(lines);
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Hooked by SendNccUpdateCommand; feeds the NCC update parser.
        /// </summary>
        protected virtual void NccUpdateCommandDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                var port = sender as SerialPort;

                if (port == null)
                {
                    return;
                }

                var read = port.ReadExisting();

                buffer += read;

                if (!buffer.Contains(lineterminator))
                {
                    return;
                }

                var data = buffer.Split(new string[] { lineterminator }, StringSplitOptions.None);

                buffer = data[data.Length - 1];

                var lines = new string[data.Length - 1];

                Array.Copy(data, lines, data.Length - 1);

                ProcessNccUpdateResponse(lines);
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Hooked by SendDeviceStatusCommand; passes complete lines to the device status parser.
        /// </summary>
        protected virtual void UsCommandDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                var port = sender as SerialPort;

                if (port == null)
                {
                    return;
                }

                var read = port.ReadExisting();

                buffer += read;

                if (!buffer.Contains(lineterminator))
                {
                    return;
                }

                var data = buffer.Split(new string[] { lineterminator }, StringSplitOptions.None);

                buffer = data[data.Length - 1];

                var lines = new string[data.Length - 1];

                Array.Copy(data, lines, data.Length - 1);

                ProcessDeviceStatusResponse(lines);
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Writes the bootloader command and closes the port without waiting for a reply, since no
        /// DataReceived handler is attached. The port name is not checked here, and a failure to
        /// create or open the port is logged while the method returns normally, so the caller gets
        /// no failure result.
        /// </summary>
        public void SendBootLoaderCommand(string portid)
        {
            SerialPort port = null;

            try
            {
                // Cleared like in the other Send methods, so no partial line from an earlier
                // exchange remains.
                buffer = "";

                port = CreateSerialPort(portid);

                if (port == null)
                {
                    throw new Exception("Unable to create serial port");
                }

                port.Open();

                if (!port.IsOpen)
                {
                    throw new Exception("Unable to connect to device for bootloader mode");
                }

                SendDeviceSpecificBootLoaderCommand(port);
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
            }
            finally
            {
                // The port is closed whether the write succeeded or threw, so it is not left open
                // after the call.
                if ((port != null) && port.IsOpen)
                {
                    port.Close();
                }
            }
        }

        /// <summary>
        /// Asks the device to update one controlled item and waits up to 90 seconds for the
        /// completeness check. It then returns Success if any received key contains "Update
        /// Successful" in any letter case, otherwise Failed. A blank port name or a
        /// FileNotFoundException gives SerialPortNotFound, an expired deadline gives TimedOut, and
        /// any other exception gives Failed.
        /// </summary>
        public DeviceResponse SendControlledItemUpdateCommand(string portid, int controlleditemid)
        {
            SerialPort port = null;

            try
            {
                if (string.IsNullOrWhiteSpace(portid))
                {
                    Log.Error($"\"{portid}\" is not a valid serial port address");

                    return DeviceResponse.SerialPortNotFound;
                }

                Log.Debug($"portid = {portid}");
                Log.Debug($"{nameof(controlleditemid)} = {controlleditemid}");

                buffer = string.Empty;
                // Emptied before the port opens, so only replies to this request can satisfy the
                // completeness check.
                rawchannelupdatevalues.Clear();

                port = CreateSerialPort(portid);

                if (port == null)
                {
                    throw new Exception("Unable to create serial port");
                }

                // Attached before the port is opened and the command written, so the first reply
                // event already reaches the parser.
                port.DataReceived += ControlledItemUpdateCommandDataReceived;

                port.Open();

                if (!port.IsOpen)
                {
                    throw new Exception("Unable to connect to device for identification");
                }

                SendDeviceSpecificControlledItemUpdateCommand(port, controlleditemid);

                // The deadline starts after the write hook returns, so time spent sending does not
                // count toward the 90 seconds.
                var timeout = DateTime.Now.AddSeconds(90.0d);

                // Re-checks the dictionary with no pause between checks until the deadline passes.
                while (DateTime.Now < timeout)
                {
                    if (HaveFullControlledItemUpdateResponse(rawchannelupdatevalues, controlleditemid))
                    {
                        // Once the check passes, the outcome depends only on the key text: a key
                        // "update successful" gives Success, while a reply that passes the check
                        // without that phrase gives Failed.
                        return rawchannelupdatevalues.Any(x => x.Key.Contains("Update Successful", StringComparison.OrdinalIgnoreCase)) ?
                            DeviceResponse.Success :
                            DeviceResponse.Failed;
                    }
                }

                Log.Error("Timed out waiting for response from device");

                return DeviceResponse.TimedOut;
            }
            catch (System.IO.FileNotFoundException ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
                return DeviceResponse.SerialPortNotFound;
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
                return DeviceResponse.Failed;
            }
            finally
            {
                if ((port != null) && port.IsOpen)
                {
                    port.Close();
                }
            }
        }

        /// <summary>
        /// Requests information for one controlled item and returns the information dictionary once
        /// the completeness check passes within 10 seconds. A blank port name, a port or write
        /// failure, or the deadline each throw inside the try and are caught, logged and turned
        /// into null, so null is the only failure result.
        /// </summary>
        public IDictionary<string, string> SendControlledItemInformationCommand(string portid, int controlleditemid)
        {
            SerialPort port = null;

            try
            {
                if (string.IsNullOrWhiteSpace(portid))
                {
                    throw new ArgumentNullException(nameof(portid));
                }

                Log.Debug($"portid = {portid}");
                Log.Debug($"{nameof(controlleditemid)} = {controlleditemid}");

                buffer = string.Empty;
                rawcontrollediteminfovalues.Clear();

                port = CreateSerialPort(portid);

                if (port == null)
                {
                    throw new Exception("Unable to create serial port");
                }

                port.DataReceived += ControlledItemInformationCommandDataReceived;

                port.Open();

                if (!port.IsOpen)
                {
                    throw new Exception("Unable to connect to device for status update");
                }

                SendDeviceSpecificControlledItemInformationCommand(port, controlleditemid);

                // The ten seconds are counted from after the command has been written.
                DateTime timeout = DateTime.Now.AddSeconds(10.0d);

                while (DateTime.Now < timeout)
                {
                    if (HaveFullControlledItemInformationResponse(rawcontrollediteminfovalues, controlleditemid))
                    {
                        return rawcontrollediteminfovalues;
                    }
                }

                throw new Exception("Timed out waiting for response from device");
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
                return null;
            }
            finally
            {
                if ((port != null) && port.IsOpen)
                {
                    port.Close();
                }
            }
        }

        /// <summary>
        /// Sends the status command and returns the status dictionary, which is filled through the
        /// handler hooked below. It returns null on a blank port name, on any error, or after a
        /// 10-second timeout.
        /// </summary>
        public IDictionary<string, string> SendDeviceStatusCommand(string portid)
        {
            SerialPort port = null;

            try
            {
                if (string.IsNullOrWhiteSpace(portid))
                {
                    throw new ArgumentNullException(nameof(portid));
                }

                buffer = string.Empty;
                rawdevicestatusvalues.Clear();

                port = CreateSerialPort(portid);

                if (port == null)
                {
                    throw new Exception("Unable to create serial port");
                }

                port.DataReceived += UsCommandDataReceived;

                port.Open();

                if (!port.IsOpen)
                {
                    throw new Exception("Unable to connect to device for status update");
                }

                SendDeviceSpecificStatusCommand(port);

                DateTime timeout = DateTime.Now.AddSeconds(10.0d);

                while (DateTime.Now < timeout)
                {
                    if (HaveFullDeviceStatusResponse(rawdevicestatusvalues))
                    {
                        return rawdevicestatusvalues;
                    }
                }

                throw new Exception("Timed out waiting for response from device");
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
                return null;
            }
            finally
            {
                if ((port != null) && port.IsOpen)
                {
                    port.Close();
                }
            }
        }

        /// <summary>
        /// Same pattern for identification: the result is the identify dictionary once the ID
        /// completeness check passes, or null.
        /// </summary>
        public IDictionary<string, string> SendIdentifyCommand(string portid)
        {
            SerialPort port = null;

            try
            {
                if (string.IsNullOrWhiteSpace(portid))
                {
                    throw new ArgumentNullException(nameof(portid));
                }

                buffer = string.Empty;
                rawidentifyvalues.Clear();

                port = CreateSerialPort(portid);

                if (port == null)
                {
                    throw new Exception("Unable to create serial port");
                }

                port.DataReceived += IdCommandDataReceived;

                port.Open();

                if (!port.IsOpen)
                {
                    throw new Exception("Unable to connect to device for identification");
                }

                SendDeviceSpecificIdCommand(port);

                DateTime timeout = DateTime.Now.AddSeconds(10.0d);

                while (DateTime.Now < timeout)
                {
                    if (HaveFullIdResponse(rawidentifyvalues))
                    {
                        return rawidentifyvalues;
                    }
                }

                throw new Exception("Timed out waiting for response from device");
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
                return null;
            }
            finally
            {
                if ((port != null) && port.IsOpen)
                {
                    port.Close();
                }
            }
        }

        /// <summary>
        /// Queries the NCC identity and returns the NCC identify dictionary once it is complete. It
        /// returns null on an error or timeout, and also returns null as soon as the
        /// invalid-command text has been parsed as a key.
        /// </summary>
        public IDictionary<string, string> SendNccIdentifyCommand(string portid)
        {
            SerialPort port = null;

            try
            {
                if (string.IsNullOrWhiteSpace(portid))
                {
                    throw new ArgumentNullException(nameof(portid));
                }

                buffer = string.Empty;
                rawnccidentifyvalues.Clear();

                port = CreateSerialPort(portid);

                if (port == null)
                {
                    throw new Exception("Unable to create serial port");
                }

                port.DataReceived += NccIdCommandDataReceived;

                port.Open();

                if (!port.IsOpen)
                {
                    throw new Exception("Unable to connect to device for identification");
                }

                SendDeviceSpecificNccIdCommand(port);

                DateTime timeout = DateTime.Now.AddSeconds(10.0d);

                while (DateTime.Now < timeout)
                {
                    // The rejection is checked first, so an InvalidCommand line returns null even
                    // when the completeness check would accept the dictionary.
                    if (rawnccidentifyvalues.ContainsKey(InvalidCommand))
                    {
                        return null;
                    }
                    else if (HaveFullNccIdResponse(rawnccidentifyvalues))
                    {
                        return rawnccidentifyvalues;
                    }
                }

                throw new Exception("Timed out waiting for response from device");
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
                return null;
            }
            finally
            {
                if ((port != null) && port.IsOpen)
                {
                    port.Close();
                }
            }
        }

        /// <summary>
        /// Waits 60 seconds by default.
        /// </summary>
        public bool SendNccUpdateCommand(string portid)
        {
            return SendNccUpdateCommand(portid, 60);
        }

        /// <summary>
        /// Starts an NCC update and waits interval seconds for the completeness check, returning
        /// true only if it passes in time; the collected lines themselves are not returned. A blank
        /// port name, any error or the deadline gives false.
        /// </summary>
        public bool SendNccUpdateCommand(string portid, int interval)
        {
            SerialPort port = null;

            try
            {
                if (string.IsNullOrWhiteSpace(portid))
                {
                    throw new ArgumentNullException(nameof(portid));
                }

                buffer = string.Empty;
                rawnccupdatevalues.Clear();

                port = CreateSerialPort(portid);

                if (port == null)
                {
                    throw new Exception("Unable to create serial port");
                }

                port.DataReceived += NccUpdateCommandDataReceived;

                port.Open();

                if (!port.IsOpen)
                {
                    throw new Exception("Unable to connect to device for identification");
                }

                SendDeviceSpecificNccUpdateCommand(port);

                // Dividing by 1.0d turns the integer into a double of the same value, so 60
                // becomes 60.0 seconds. With zero or a negative interval the deadline is already
                // reached, so the loop never runs and the method returns false.
                DateTime timeout = DateTime.Now.AddSeconds(interval / 1.0d);

                while (DateTime.Now < timeout)
                {
                    if (HaveFullNccUpdateResponse(rawnccupdatevalues))
                    {
                        return true;
                    }
                }

                throw new Exception("Timed out waiting for response from device");
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
                return false;
            }
            finally
            {
                if ((port != null) && port.IsOpen)
                {
                    port.Close();
                }
            }
        }

        /// <summary>
        /// Writes the restart command with the same open, write and close pattern as the bootloader
        /// command: no handler, no wait, and failures are logged rather than thrown.
        /// </summary>
        public void SendRestartCommand(string portid)
        {
            SerialPort port = null;

            try
            {
                buffer = "";

                port = CreateSerialPort(portid);

                if (port == null)
                {
                    throw new Exception("Unable to create serial port");
                }

                port.Open();

                if (!port.IsOpen)
                {
                    throw new Exception("Unable to connect to device for restart");
                }

                SendDeviceSpecificRestartCommand(port);
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.GetType().Name}: {ex.Message}");
            }
            finally
            {
                if ((port != null) && port.IsOpen)
                {
                    port.Close();
                }
            }
        }
    }
}
