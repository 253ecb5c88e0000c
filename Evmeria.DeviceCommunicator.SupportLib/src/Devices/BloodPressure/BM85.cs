/*
 * Reads the stored blood-pressure records from a USB HID meter and returns them split into two
 * user zones. ReadData opens the device through Initialize, then runs Shake, IdConfirm1,
 * GetMemCount, GetMemContent and EndCommunication in that order, and each step runs only while
 * connectionStatus is still Success. Every exchange goes through SendMessage, which clears
 * responseReceived and records lastSentSignal. OnReport then passes the reply to
 * ProcessReceivedData, which branches on lastSentSignal to set responseReceived and fill memCount,
 * receivedDeviceName or recordContentSignal. After the session, SeparateMemoryZoneData decodes the
 * collected bytes in 8-byte records. Step failures are stored in the status, error code, message
 * and stack trace fields and returned, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Evmeria.DeviceCommunicator.BM70UsbLibrary;
using Evmeria.DeviceCommunicator.SerialSupportLib.Utility;
using Evmeria.DeviceCommunicator.SupportLib.Entity;
using static Evmeria.DeviceCommunicator.SupportLib.Entity.General;
using Evmeria.DeviceCommunicator.SupportLib.HelperMethods;
using Evmeria.DeviceCommunicator.SupportLib.Measure;
using Evmeria.DeviceCommunicator.UsbSupportLib;

namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodPressure
{
	using HelperMethods = Evmeria.DeviceCommunicator.SerialSupportLib.Utility.HelperMethods;
	using GeneralDeclaration = Evmeria.DeviceCommunicator.BM70UsbLibrary.GeneralDeclaration;

	/// <summary>
	/// ReadData resets the status, the zone lists and both byte buffers at its start. It does not
	/// reset recievedMessage, errorMessage, stackTrace, connectionErrorCode or memCount, so these
	/// keep values from an earlier read on the same instance.
	/// </summary>
	public class BM85 : IBloodPressure
	{
		/// <summary>
		/// Builds the result from the fields the protocol steps leave behind. AllObservations is
		/// empty unless every step, including EndCommunication, left the status at Success and
		/// decoding did not fail.
		/// </summary>
		public BloodPressureObservation ReadData()
		{
			Dictionary<int, List<Measure.BloodPressure>> observations = new Dictionary<int, List<Measure.BloodPressure>>();
			// The status starts as Success because every later step is gated on it staying
			// Success.
			this.connectionStatus = ConnectionStatus.Success;
			this.ObservationOfMemoryZone1 = new List<Measure.BloodPressure>();
			this.ObservationOfMemoryZone2 = new List<Measure.BloodPressure>();
			this.receivedDeviceName.Clear();
			this.recordContentSignal.Clear();
			// Initialize returns null when no device is found, but the status is then Failure, so
			// the device is never used, and using accepts a null value.
			using (HidDevice device = this.Initialize())
			{
				if (this.connectionStatus == ConnectionStatus.Success)
				{
					this.Shake(device);
					if (this.connectionStatus == ConnectionStatus.Success)
					{
						this.IdConfirm1(device);
						if (this.connectionStatus == ConnectionStatus.Success)
						{
							this.GetMemCount(device);
							if (this.connectionStatus == ConnectionStatus.Success)
							{
								this.GetMemContent(device);
							}
							// Runs whenever ID confirmation succeeded, even if the count or
							// content step failed. A failure here also sets the status to Failure,
							// so no data is decoded even after every record has arrived.
							this.EndCommunication(device);
						}
					}
				}
			}
			// Decoding runs only on full success. Otherwise observations stays the empty
			// dictionary created above.
			if (this.connectionStatus == ConnectionStatus.Success)
			{
				observations = this.GetGeneratedData();
			}
			// Disposes the device object held by the shared GeneralDeclaration.usb instance, if
			// one is set, separately from the HidDevice the using block disposes.
			if (GeneralDeclaration.usb.SpecifiedDevice != null)
			{
				GeneralDeclaration.usb.SpecifiedDevice.Dispose();
			}
			BloodPressureObservation bloodPressureObservation = new BloodPressureObservation
			{
				AllObservations = observations,
				ConnectionStatus = this.connectionStatus,
				ConnectionErrorCode = this.connectionErrorCode,
				ErrorMessage = this.errorMessage,
				StackTrace = this.stackTrace,
				DecimalMessage = this.recievedMessage
			};
			HelperMethods.WriteIntoMemoryLog("Data transfer Status : " + this.connectionStatus.ToString());
			if (this.connectionStatus == ConnectionStatus.Failure)
			{
				HelperMethods.WriteIntoMemoryLog("Error Code : " + this.connectionErrorCode.ToString());
				HelperMethods.WriteIntoMemoryLog("Received Data : " + this.recievedMessage);
			}
			return bloodPressureObservation;
		}

		/// <summary>
		/// Tries up to 3 times. Each try sends the signal, reads one report with sleepInterval as
		/// the argument, then waits 80 ms. Any reply ends the retries, because ProcessReceivedData
		/// sets responseReceived for a Shake reply whatever its first byte is. That byte only
		/// changes what is logged.
		/// </summary>
		private void Shake(HidDevice device)
		{
			try
			{
				for (int i = 0; i < 3; i++)
				{
					HelperMethods.WriteIntoMemoryLog("Sending Shake Signal : Attempt : " + (i + 1).ToString());
					this.SendMessage(device, BM85SignalType.Shake, 0);
					this.OnReport(device.ReadReport(sleepInterval));
					DateTime dateTime = DateTime.Now;
					// Busy-waits on the clock until 80 ms have passed since dateTime, keeping the
					// calling thread occupied.
					while (dateTime.AddMilliseconds((double)80) > DateTime.Now)
					{
					}
					if (this.responseReceived)
					{
						break;
					}
				}
				if (this.responseReceived)
				{
					this.connectionStatus = ConnectionStatus.Success;
				}
				else
				{
					HelperMethods.WriteIntoMemoryLog("Shake : Timeout");
					this.connectionStatus = ConnectionStatus.Failure;
					this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				}
			}
			catch (Exception ex)
			{
				HelperMethods.WriteIntoMemoryLog("Sending Shake Signal");
				HelperMethods.ErrorLog(ex);
				this.connectionStatus = ConnectionStatus.Failure;
				this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				this.errorMessage = ex.Message;
				this.stackTrace = ex.StackTrace;
			}
		}

		/// <summary>
		/// Each attempt sends all four ID signals back to back and reads one report. SendMessage
		/// overwrites lastSentSignal on every send, so the reply is handled as a reply to
		/// IDConfirm4.
		/// </summary>
		private void IdConfirm(HidDevice device)
		{
			try
			{
				int i = 0;
				BM85SignalType iDConfirmSignal = this.GetIDConfirmSignal(i);
				int j = 0;
				while (j < 3)
				{
					HelperMethods.WriteIntoMemoryLog("Sending " + iDConfirmSignal.ToString() + " : Attempt : " + (j + 1).ToString());
					this.SendMessage(device, BM85SignalType.IDConfirm1, 0);
					this.SendMessage(device, BM85SignalType.IDConfirm2, 0);
					this.SendMessage(device, BM85SignalType.IDConfirm3, 0);
					this.SendMessage(device, BM85SignalType.IDConfirm4, 0);
					this.OnReport(device.ReadReport(sleepInterval));
					DateTime dateTime = DateTime.Now;
					while (dateTime.AddMilliseconds((double)80) > DateTime.Now)
					{
					}
					if (this.responseReceived)
					{
						break;
					}
					j++;
				}
				if (this.responseReceived)
				{
					string strDeviceName = this.expectedIDConfirmSignal;
					HelperMethods.WriteIntoMemoryLog("IDConfirm : Response Signal : DeviceName Recived: " + strDeviceName);
					if (strDeviceName.Equals(this.expectedIDConfirmSignal, StringComparison.InvariantCultureIgnoreCase))
					{
						HelperMethods.WriteIntoMemoryLog("IDConfirm : Response Signal : Predefined DeviceName Matched");
						this.connectionStatus = ConnectionStatus.Success;
					}
				}
				else
				{
					HelperMethods.WriteIntoMemoryLog("Id Confirm : Timeout");
					this.connectionStatus = ConnectionStatus.Failure;
					this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				}
			}
			catch (Exception ex)
			{
				HelperMethods.WriteIntoMemoryLog("Sending Id Confirm Signal");
				HelperMethods.ErrorLog(ex);
				this.connectionStatus = ConnectionStatus.Failure;
				this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				this.errorMessage = ex.Message;
				this.stackTrace = ex.StackTrace;
			}
		}

		/// <summary>
		/// Sends the four ID signals in order, each up to 3 times, so there are at most 12 sends.
		/// Each reply adds its bytes, minus every 244 byte, to receivedDeviceName. The name is
		/// therefore the concatenation of all four replies and can match only when all four
		/// answered.
		/// </summary>
		private void IdConfirm1(HidDevice device)
		{
			try
			{
				int i = 0;
				while (i < 4)
				{
					BM85SignalType iDConfirmSignal = this.GetIDConfirmSignal(i);
					int j = 0;
					while (j < 3)
					{
						HelperMethods.WriteIntoMemoryLog("Sending " + iDConfirmSignal.ToString() + " : Attempt : " + (j + 1).ToString());
						this.SendMessage(device, iDConfirmSignal, 0);
						this.OnReport(device.ReadReport(80));
						DateTime dateTime = DateTime.Now;
						while (dateTime.AddMilliseconds((double)80) > DateTime.Now)
						{
						}
						if (this.responseReceived)
						{
							break;
						}
						j++;
					}
					// A signal with no reply after 3 attempts stops the sequence. responseReceived
					// is still false, so the timeout branch below records the failure.
					if (!this.responseReceived)
					{
						break;
					}
					i++;
				}
				if (this.responseReceived)
				{
					// ReadData cleared receivedDeviceName before this, so the string holds only
					// this session's four replies.
					string text = HelperMethods.ConvertBytesToString(this.receivedDeviceName.ToArray());
					HelperMethods.WriteIntoMemoryLog("IDConfirm : Response Signal : DeviceName Recived: " + text);
					// A name mismatch is another device, and the read stops.
					if (text.Equals(this.expectedIDConfirmSignal, StringComparison.InvariantCultureIgnoreCase))
					{
						HelperMethods.WriteIntoMemoryLog("IDConfirm : Response Signal : Predefined DeviceName Matched");
						this.connectionStatus = ConnectionStatus.Success;
					}
					else
					{
						this.connectionStatus = ConnectionStatus.Failure;
						this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
					}
				}
				else
				{
					HelperMethods.WriteIntoMemoryLog("Id Confirm : Timeout");
					this.connectionStatus = ConnectionStatus.Failure;
					this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				}
			}
			catch (Exception ex)
			{
				HelperMethods.WriteIntoMemoryLog("Sending Id Confirm Signal");
				HelperMethods.ErrorLog(ex);
				this.connectionStatus = ConnectionStatus.Failure;
				this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				this.errorMessage = ex.Message;
				this.stackTrace = ex.StackTrace;
			}
		}

		/// <summary>
		/// ProcessReceivedData takes memCount from the first byte of the reply, so it ranges from 0
		/// to 255. A reply with no bytes throws inside that handler, leaves responseReceived false
		/// and causes another attempt.
		/// </summary>
		private void GetMemCount(HidDevice device)
		{
			try
			{
				for (int i = 0; i < 3; i++)
				{
					HelperMethods.WriteIntoMemoryLog("Sending MemCount Signal : Attempt : " + (i + 1).ToString());
					this.SendMessage(device, BM85SignalType.MemCount, 0);
					this.OnReport(device.ReadReport(sleepInterval));
					DateTime dateTime = DateTime.Now;
					while (dateTime.AddMilliseconds((double)80) > DateTime.Now)
					{
					}
					if (this.responseReceived)
					{
						break;
					}
				}
				if (this.responseReceived)
				{
					this.connectionStatus = ConnectionStatus.Success;
				}
				else
				{
					HelperMethods.WriteIntoMemoryLog("MemCount : Timeout");
					this.connectionStatus = ConnectionStatus.Failure;
					this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				}
			}
			catch (Exception ex)
			{
				HelperMethods.WriteIntoMemoryLog("Sending MemCount Signal");
				HelperMethods.ErrorLog(ex);
				this.connectionStatus = ConnectionStatus.Failure;
				this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				this.errorMessage = ex.Message;
				this.stackTrace = ex.StackTrace;
			}
		}

		/// <summary>
		/// Requests records 1 through memCount, each up to 3 times, and SendMessage puts the index
		/// into the request. With memCount 3, requests go out with indexes 1, 2 and 3. With
		/// memCount 0 the loop never runs, and responseReceived is still true from GetMemCount, so
		/// the step succeeds with no data.
		/// </summary>
		private void GetMemContent(HidDevice device)
		{
			try
			{
				int i = 1;
				while (i <= this.memCount)
				{
					int j = 0;
					while (j < 3)
					{
						HelperMethods.WriteIntoMemoryLog("Sending RecordContent Signal For Mem : " + i.ToString() + "Attempt : " + (j + 1).ToString());
						this.SendMessage(device, BM85SignalType.MemContent, i);
						this.OnReport(device.ReadReport(sleepInterval));
						DateTime dateTime = DateTime.Now;
						while (dateTime.AddMilliseconds((double)80) > DateTime.Now)
						{
						}
						if (this.responseReceived)
						{
							break;
						}
						j++;
					}
					// One record with no reply stops the remaining requests. Bytes already
					// collected stay in recordContentSignal, but ReadData then skips decoding
					// because the status is Failure.
					if (!this.responseReceived)
					{
						break;
					}
					i++;
				}
				if (this.responseReceived)
				{
					this.connectionStatus = ConnectionStatus.Success;
				}
				else
				{
					HelperMethods.WriteIntoMemoryLog("Id Confirm : Timeout");
					this.connectionStatus = ConnectionStatus.Failure;
					this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				}
			}
			catch (Exception ex)
			{
				HelperMethods.WriteIntoMemoryLog("Sending Id Confirm Signal");
				HelperMethods.ErrorLog(ex);
				this.connectionStatus = ConnectionStatus.Failure;
				this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				this.errorMessage = ex.Message;
				this.stackTrace = ex.StackTrace;
			}
		}

		/// <summary>
		/// Sends the two end signals 80 ms apart and reads no reply.
		/// </summary>
		private void EndCommunication(HidDevice device)
		{
			try
			{
				HelperMethods.WriteIntoMemoryLog("Sending End Communication1 Signal");
				this.SendMessage(device, BM85SignalType.EndCommunication1, 0);
				DateTime dateTime = DateTime.Now;
				while (dateTime.AddMilliseconds((double)80) > DateTime.Now)
				{
				}
				HelperMethods.WriteIntoMemoryLog("Sending End Communication2 Signal");
				this.SendMessage(device, BM85SignalType.EndCommunication2, 0);
			}
			catch (Exception ex)
			{
				HelperMethods.WriteIntoMemoryLog("Sending Shake Signal");
				HelperMethods.ErrorLog(ex);
				this.connectionStatus = ConnectionStatus.Failure;
				this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				this.errorMessage = ex.Message;
				this.stackTrace = ex.StackTrace;
			}
		}

		/// <summary>
		/// Does not talk to the device. It returns an empty observation set with the status, error
		/// fields and raw received text left by the last read.
		/// </summary>
		public BloodPressureObservation ReadDecimalData()
		{
			Dictionary<int, List<Measure.BloodPressure>> observations = new Dictionary<int, List<Measure.BloodPressure>>();
			BloodPressureObservation bloodPressureObservation = new BloodPressureObservation
			{
				AllObservations = observations,
				ConnectionStatus = this.connectionStatus,
				ConnectionErrorCode = this.connectionErrorCode,
				ErrorMessage = this.errorMessage,
				StackTrace = this.stackTrace,
				DecimalMessage = this.recievedMessage
			};
			HelperMethods.WriteIntoMemoryLog("Data transfer Status : " + this.connectionStatus.ToString());
			if (this.connectionStatus == ConnectionStatus.Failure)
			{
				HelperMethods.WriteIntoMemoryLog("Error Code : " + this.connectionErrorCode.ToString());
				HelperMethods.WriteIntoMemoryLog("Received Data : " + this.recievedMessage);
			}
			return bloodPressureObservation;
		}

		public bool CheckIfDeviceIsConnected()
		{
			// The constants are hexadecimal strings: "7406" parses to 29702 and "0C45" to 3141.
			int productId = int.Parse(BM85.productId, NumberStyles.HexNumber);
			int venderId = int.Parse(BM85.vendorId, NumberStyles.HexNumber);
			bool result;
			// Checks only whether a matching device is present. The enumerated device is disposed
			// without being opened.
			using (HidDevice hidDevice = HidDevices.Enumerate(venderId, new int[]
			{
				productId
			}).FirstOrDefault<HidDevice>())
			{
				result = (hidDevice != null);
			}
			return result;
		}

		private void usb_OnDeviceArrived(object sender, EventArgs e)
		{
		}

		private void usb_OnDeviceRemoved(object sender, EventArgs e)
		{
		}

		private void usb_OnSpecifiedDeviceArrived(object sender, EventArgs e)
		{
		}

		private void usb_OnSpecifiedDeviceRemoved(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Formats the bytes the same way as OnReport, but it also writes failures to the log.
		/// Neither method changes connectionStatus.
		/// </summary>
		private void usb_OnDataRecieved(object sender, DataRecievedEventArgs args)
		{
			try
			{
				string strRecivedData = string.Empty;
				// Each byte is written as three decimal digits and a space, so 7 becomes "007 ",
				// 85 becomes "085 " and 244 stays "244 ".
				foreach (byte singelByte in args.data)
				{
					if (singelByte.ToString().Length == 1)
					{
						strRecivedData += "00";
					}
					if (singelByte.ToString().Length == 2)
					{
						strRecivedData += "0";
					}
					strRecivedData = strRecivedData + singelByte.ToString() + " ";
				}
				this.recievedMessage = this.recievedMessage + strRecivedData + "\r\n";
				this.ProcessReceivedData(args.data);
			}
			catch (Exception ex)
			{
				HelperMethods.WriteIntoMemoryLog("Error occured while reading data");
				HelperMethods.ErrorLog(ex);
				this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				this.errorMessage = ex.Message;
				this.stackTrace = ex.StackTrace;
			}
		}

		/// <summary>
		/// The reply carries no type of its own; the handler reads it by lastSentSignal.
		/// SendMessage must therefore set that field before the report is read.
		/// </summary>
		private void ProcessReceivedData(byte[] recivedData)
		{
			string strData = HelperMethods.GetStringFromByte(recivedData);
			HelperMethods.WriteIntoMemoryLog("Rowresponse : " + strData);
			switch (this.lastSentSignal)
			{
			case BM85SignalType.Shake:
				// An empty reply throws here, and OnReport catches it, so responseReceived stays
				// false and the caller retries.
				if (recivedData[0] == 85)
				{
					HelperMethods.WriteIntoMemoryLog("Shake : Valid Response");
				}
				this.responseReceived = true;
				break;
			case BM85SignalType.IDConfirm1:
			case BM85SignalType.IDConfirm2:
			case BM85SignalType.IDConfirm3:
			case BM85SignalType.IDConfirm4:
			{
				string recordeConverted = HelperMethods.ConvertBytesToString(recivedData);
				string rowResponse = HelperMethods.GetStringFromByte(recivedData);
				HelperMethods.WriteIntoMemoryLog(this.lastSentSignal.ToString() + " : Response : RowData \n" + rowResponse);
				HelperMethods.WriteIntoMemoryLog(this.lastSentSignal.ToString() + " : Response : \n" + recordeConverted);
				// Every 244 byte is dropped wherever it appears in the reply, not only at the end.
				for (int i = 0; i < recivedData.Length; i++)
				{
					if (recivedData[i] != 244)
					{
						this.receivedDeviceName.Add(recivedData[i]);
					}
				}
				this.responseReceived = true;
				break;
			}
			case BM85SignalType.MemCount:
				try
				{
					int count = Convert.ToInt32(recivedData[0]);
					HelperMethods.WriteIntoMemoryLog("RecordCount : Response - total Record Count : " + count.ToString());
					this.memCount = count;
					this.responseReceived = true;
				}
				catch (Exception ex)
				{
					HelperMethods.WriteIntoMemoryLog("Error occured while receiving data");
					HelperMethods.ErrorLog(ex);
				}
				break;
			case BM85SignalType.MemContent:
				// The whole reply is appended as it is. SeparateMemoryZoneData reads the buffer in
				// fixed 8-byte steps across reply boundaries, so each reply's length sets where
				// later records start.
				for (int i = 0; i < recivedData.Length; i++)
				{
					byte rec = recivedData[i];
					this.recordContentSignal.Add(rec);
				}
				this.responseReceived = true;
				break;
			case BM85SignalType.EndCommunication1:
				this.responseReceived = true;
				break;
			case BM85SignalType.EndCommunication2:
				this.responseReceived = true;
				break;
			}
		}

		/// <summary>
		/// Appends the reply to recievedMessage as a text line and then processes it. An exception
		/// records the error code and message but not a Failure status; the caller decides that
		/// from responseReceived.
		/// </summary>
		private void OnReport(HidReport report)
		{
			try
			{
				string strRecivedData = string.Empty;
				foreach (byte singelByte in report.Data)
				{
					if (singelByte.ToString().Length == 1)
					{
						strRecivedData += "00";
					}
					if (singelByte.ToString().Length == 2)
					{
						strRecivedData += "0";
					}
					strRecivedData = strRecivedData + singelByte.ToString() + " ";
				}
				this.recievedMessage = this.recievedMessage + strRecivedData + "\r\n";
				this.ProcessReceivedData(report.Data);
			}
			catch (Exception ex)
			{
				this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				this.errorMessage = ex.Message;
				this.stackTrace = ex.StackTrace;
			}
		}

		private void usb_OnDataSend(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Looks up the device by the hexadecimal vendor and product strings and opens it. A
		/// missing device gives null with NoDeviceDetected. A device that fails to open is still
		/// returned, with DeviceNeedsToBeDetectedAgain, and ReadData relies on the status to avoid
		/// using it. Exceptions are recorded and then rethrown to ReadData's caller.
		/// </summary>
		public HidDevice Initialize()
		{
			HidDevice usbDevice;
			try
			{
				HelperMethods.WriteIntoMemoryLog("Data transfer started for BM85");
				usbDevice = CommonMethods.EnumrateHIDDevice(BM85.vendorId, BM85.productId);
				if (usbDevice == null)
				{
					HelperMethods.WriteIntoMemoryLog("Device not found");
					this.connectionStatus = ConnectionStatus.Failure;
					this.connectionErrorCode = ConnectionErrorCode.NoDeviceDetected;
				}
				else
				{
					HelperMethods.WriteIntoMemoryLog("Device found and trying to open device to read data");
					if (usbDevice.OpenDevice())
					{
						usbDevice.Inserted += BM85.DeviceAttachedHandler;
						usbDevice.Removed += BM85.DeviceRemovedHandler;
						usbDevice.MonitorDeviceEvents = true;
					}
					else
					{
						this.connectionStatus = ConnectionStatus.Failure;
						this.connectionErrorCode = ConnectionErrorCode.DeviceNeedsToBeDetectedAgain;
					}
				}
			}
			catch (Exception ex)
			{
				HelperMethods.WriteIntoMemoryLog("Error occured while opening device");
				HelperMethods.ErrorLog(ex);
				this.connectionStatus = ConnectionStatus.Failure;
				this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				this.errorMessage = ex.Message;
				this.stackTrace = ex.StackTrace;
				throw;
			}
			return usbDevice;
		}

		private static void DeviceAttachedHandler()
		{
		}

		private static void DeviceRemovedHandler()
		{
		}

		/// <summary>
		/// responseReceived and lastSentSignal are set before the write so that the next report
		/// read is matched to this signal.
		/// </summary>
		public void SendMessage(HidDevice device, BM85SignalType signalType, int memCount = 0)
		{
			try
			{
				this.responseReceived = false;
				this.lastSentSignal = signalType;
				switch (signalType)
				{
				case BM85SignalType.Shake:
					device.SetOutputReport(ref this.byteSignalShake);
					break;
				case BM85SignalType.IDConfirm1:
					device.SetOutputReport(ref this.byteIdConfirm1);
					break;
				case BM85SignalType.IDConfirm2:
					device.SetOutputReport(ref this.byteIdConfirm2);
					break;
				case BM85SignalType.IDConfirm3:
					device.SetOutputReport(ref this.byteIdConfirm3);
					break;
				case BM85SignalType.IDConfirm4:
					device.SetOutputReport(ref this.byteIdConfirm4);
					break;
				case BM85SignalType.MemCount:
					device.SetOutputReport(ref this.byteMemCount);
					break;
				case BM85SignalType.MemContent:
				{
					// This is the same array as the field, not a copy, so byte 2 keeps the last
					// record index between calls. memCount comes from a single byte, so any index
					// up to 255 fits the cast.
					byte[] byteSignal = this.byteMemContent;
					byteSignal[2] = (byte)memCount;
					device.SetOutputReport(ref byteSignal);
					break;
				}
				case BM85SignalType.EndCommunication1:
					device.SetOutputReport(ref this.byteEndCommunication1);
					break;
				case BM85SignalType.EndCommunication2:
					device.SetOutputReport(ref this.byteEndCommunication2);
					break;
				}
			}
			catch (Exception ex)
			{
				this.connectionStatus = ConnectionStatus.Failure;
				this.connectionErrorCode = ConnectionErrorCode.DataTransferFailure;
				this.errorMessage = ex.Message;
				this.stackTrace = ex.StackTrace;
			}
		}

		/// <summary>
		/// True when the top bit is set; 133 gives true and 5 gives false.
		/// </summary>
		private bool CheckforLastBit(byte byteValue)
		{
			int intValue = byteValue;
			return intValue >= 128;
		}

		/// <summary>
		/// Clears the top bit, so 140 gives 12 and 12 stays 12.
		/// </summary>
		private int GetValueExcludingLastBit(byte byteValue)
		{
			int intValue = byteValue;
			if (intValue >= 128)
			{
				return intValue - 128;
			}
			return intValue;
		}

		/// <summary>
		/// The day byte's top bit picks the zone: 133 gives 2 and 5 gives 1.
		/// </summary>
		private int GetUserGroup(int byteValue)
		{
			int intValue = byteValue;
			if (intValue >= 128)
			{
				return 2;
			}
			return 1;
		}

		/// <summary>
		/// Keys 1 and 2 are both added, even when a zone list is empty. If decoding throws, neither
		/// is added and an empty dictionary is returned with FormateDataError, discarding any
		/// records already decoded.
		/// </summary>
		private Dictionary<int, List<Measure.BloodPressure>> GetGeneratedData()
		{
			Dictionary<int, List<Measure.BloodPressure>> result = new Dictionary<int, List<Measure.BloodPressure>>();
			try
			{
				this.SeparateMemoryZoneData();
				result.Add(1, this.ObservationOfMemoryZone1);
				result.Add(2, this.ObservationOfMemoryZone2);
			}
			catch (Exception ex)
			{
				this.connectionStatus = ConnectionStatus.Failure;
				this.connectionErrorCode = ConnectionErrorCode.FormateDataError;
				this.errorMessage = ex.Message;
				this.stackTrace = ex.StackTrace;
			}
			return result;
		}

		private void SeparateMemoryZoneData()
		{
			try
			{
				int day = 1;
				int year = 0;
				int hour = 0;
				int miniute = 0;
				// Each record is 8 bytes: systolic-25, diastolic-25, pulse, flags+month, user
				// bit+day, hour, minute, rhythm bit+year. A trailing partial record throws on
				// indexing, and the read fails with a format error.
				for (int i = 0; i < this.recordContentSignal.Count; i += 8)
				{
					// Pressure bytes are stored offset by 25, so a systolic byte of 95 gives 120.
					Measure.BloodPressure bpData = new Measure.BloodPressure
					{
						Systolic = this.recordContentSignal[i] + 25,
						Diastolic = this.recordContentSignal[i + 1] + 25,
						Pulse = (int)this.recordContentSignal[i + 2],
						HSDDetacted = !this.CheckForHSD(this.recordContentSignal[i + 3])
					};
					// The month is the low six bits of byte 3, and the top two bits of that byte
					// feed the position flags below.
					int month = this.GetMonth(this.recordContentSignal[i + 3]);
					bpData.IsValidSittingPossition = !this.CheckForHSD(this.recordContentSignal[i + 3]);
					// The ! operator on a bool? keeps null as null, so top bits 01 leave HSDValue
					// null.
					bpData.HSDValue = !this.CheckForHSDHMPro(this.recordContentSignal[i + 3]);
					day = this.GetValueExcludingLastBit(this.recordContentSignal[i + 4]);
					int userGroup = this.GetUserGroup((int)this.recordContentSignal[i + 4]);
					hour = (int)this.recordContentSignal[i + 5];
					miniute = (int)this.recordContentSignal[i + 6];
					// The year is 2000 plus the low seven bits, giving 2000 to 2127. A byte of 152
					// gives 24, or 2024, with the top bit set.
					int shortYear = this.GetValueExcludingLastBit(this.recordContentSignal[i + 7]);
					year = 2000 + shortYear;
					bpData.IsRegularHeartbitDetacted = !this.CheckforLastBit(this.recordContentSignal[i + 7]);
					// DateTime throws when the decoded month or day is out of range, for example
					// month 0, and the read fails with a format error.
					bpData.Date = new DateTime(year, month, day);
					bpData.Time = new DateTime(year, month, day, hour, miniute, 0);
					// The zone follows the top bit of the day byte, taken by GetUserGroup above.
					if (userGroup == 1)
					{
						this.ObservationOfMemoryZone1.Add(bpData);
					}
					else
					{
						this.ObservationOfMemoryZone2.Add(bpData);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Looks only at the top two of the eight binary digits. Patterns 10 and 11 give true, and
		/// 00 and 01 give false, so 133 ("10000101") is true and 65 ("01000001") is false.
		/// SeparateMemoryZoneData stores the negation.
		/// </summary>
		public bool CheckForHSD(byte data)
		{
			bool isDetacted = false;
			string input = Convert.ToString((int)data, 2).PadLeft(8, '0');
			string firstTwoChars = input.Substring(0, 2);
			string frstBit = input.Substring(0, 1);
			if (firstTwoChars == "00")
			{
				isDetacted = false;
			}
			else if (firstTwoChars == "10")
			{
				isDetacted = true;
			}
			else if (firstTwoChars == "01")
			{
				isDetacted = false;
			}
			else if (frstBit == "0")
			{
				isDetacted = false;
			}
			else
			{
				isDetacted = true;
			}
			return isDetacted;
		}

		/// <summary>
		/// Like CheckForHSD, except that top bits 01 give null; 00 gives false and 10 or 11 give
		/// true. So 65 gives null and 197 gives true.
		/// </summary>
		public bool? CheckForHSDHMPro(byte data)
		{
			bool? result = new bool?(false);
			string input = Convert.ToString((int)data, 2).PadLeft(8, '0');
			string firstTwoChars = input.Substring(0, 2);
			string frstBit = input.Substring(0, 1);
			if (firstTwoChars == "00")
			{
				result = new bool?(false);
			}
			else if (firstTwoChars == "10")
			{
				result = new bool?(true);
			}
			else if (firstTwoChars == "01")
			{
				result = null;
			}
			else if (frstBit == "0")
			{
				result = new bool?(false);
			}
			else
			{
				result = new bool?(true);
			}
			return result;
		}

		/// <summary>
		/// Drops the top two binary digits and reads the remaining six, so 133 ("10000101") gives
		/// 5. Results run from 0 to 63, and values outside 1 to 12 make the later DateTime
		/// construction throw.
		/// </summary>
		public int GetMonth(byte data)
		{
			string input = Convert.ToString((int)data, 2).PadLeft(8, '0');
			string lastSixChar = input.Substring(2);
			return Convert.ToInt32(lastSixChar, 2);
		}

		/// <summary>
		/// Maps 0 to 3 onto the four ID signals in order. Any other value falls back to IDConfirm1.
		/// </summary>
		private BM85SignalType GetIDConfirmSignal(int sentSignal)
		{
			switch (sentSignal)
			{
			case 0:
				return BM85SignalType.IDConfirm1;
			case 1:
				return BM85SignalType.IDConfirm2;
			case 2:
				return BM85SignalType.IDConfirm3;
			case 3:
				return BM85SignalType.IDConfirm4;
			default:
				return BM85SignalType.IDConfirm1;
			}
		}

		/// <summary>
		/// SendMessage writes these nine-byte arrays as output reports, one array per signal type.
		/// </summary>
		private byte[] byteSignalShake = new byte[]
		{
			0,
			170,
			244,
			244,
			244,
			244,
			244,
			244,
			244
		};

		private byte[] byteIdConfirm1 = new byte[]
		{
			0,
			164,
			244,
			244,
			244,
			244,
			244,
			244,
			244
		};

		private byte[] byteIdConfirm2 = new byte[]
		{
			0,
			165,
			244,
			244,
			244,
			244,
			244,
			244,
			244
		};

		private byte[] byteIdConfirm3 = new byte[]
		{
			0,
			166,
			244,
			244,
			244,
			244,
			244,
			244,
			244
		};

		private byte[] byteIdConfirm4 = new byte[]
		{
			0,
			167,
			244,
			244,
			244,
			244,
			244,
			244,
			244
		};

		private byte[] byteMemCount = new byte[]
		{
			0,
			162,
			244,
			244,
			244,
			244,
			244,
			244,
			244
		};

		/// <summary>
		/// SendMessage overwrites index 2 of this array with the record index before each send.
		/// </summary>
		private byte[] byteMemContent = new byte[]
		{
			0,
			163,
			244,
			244,
			244,
			244,
			244,
			244,
			244
		};

		private byte[] byteEndCommunication1 = new byte[]
		{
			0,
			247,
			244,
			244,
			244,
			244,
			244,
			244,
			244
		};

		private byte[] byteEndCommunication2 = new byte[]
		{
			0,
			246,
			244,
			244,
			244,
			244,
			244,
			244,
			244
		};

		/// <summary>
		/// ReadData replaces both lists on each call, and SeparateMemoryZoneData fills them
		/// according to the user bit of each record.
		/// </summary>
		private List<Measure.BloodPressure> ObservationOfMemoryZone1 = new List<Measure.BloodPressure>();

		private List<Measure.BloodPressure> ObservationOfMemoryZone2 = new List<Measure.BloodPressure>();

		/// <summary>
		/// Only appended to by OnReport and usb_OnDataRecieved. ReadData does not reset it, so it
		/// keeps growing across reads on one instance and is returned as DecimalMessage.
		/// </summary>
		private string recievedMessage = string.Empty;

		private string errorMessage = string.Empty;

		private string stackTrace = string.Empty;

		private ConnectionStatus connectionStatus = ConnectionStatus.Success;

		/// <summary>
		/// Cleared by SendMessage and set by ProcessReceivedData. Each step checks it after the
		/// read to decide whether to retry.
		/// </summary>
		private bool responseReceived;

		/// <summary>
		/// Compared, ignoring case, with the name assembled from the four ID replies.
		/// </summary>
		private readonly string expectedIDConfirmSignal = "Andon Blood Pressure Meter KD001";

		/// <summary>
		/// Collects reply bytes other than 244 across all four ID signals. ReadData clears it.
		/// </summary>
		private List<byte> receivedDeviceName = new List<byte>();

		/// <summary>
		/// Holds every record reply in arrival order, which SeparateMemoryZoneData decodes 8 bytes
		/// at a time. ReadData clears it.
		/// </summary>
		private List<byte> recordContentSignal = new List<byte>();

		/// <summary>
		/// Set from the first byte of the count reply, so it is 0 to 255, and it bounds the record
		/// requests.
		/// </summary>
		private int memCount;

		/// <summary>
		/// Hexadecimal text, parsed by CheckIfDeviceIsConnected and passed as a string to the
		/// enumeration in Initialize.
		/// </summary>
		private const string productId = "7406";

		private const string vendorId = "0C45";

		private ConnectionErrorCode connectionErrorCode;

		/// <summary>
		/// Used as the ReadReport argument in most steps, and equal to the 80 used in the waits and
		/// in IdConfirm1's reads.
		/// </summary>
		private const int sleepInterval = 80;

		/// <summary>
		/// Set by SendMessage and read by ProcessReceivedData to decide how the next reply is
		/// handled.
		/// </summary>
		private BM85SignalType lastSentSignal;
	}
}
