/*
 * Wraps an open native camera device: each operation calls the native library, turns a failed
 * result into an exception carrying an HRESULT-style code and the native error text, and then
 * rethrows any exception an event handler raised during the call. The constructor stores a weak
 * GCHandle to the Device in an unmanaged block and registers the native device callback with that
 * block as its context. RaiseEvent maps each callback type onto one of the public events. It
 * catches handler exceptions and parks them in a per-thread data slot, and the next operation on
 * the same thread rethrows them. Dispose or the finalizer unregisters the callback, frees the
 * handle and the block, and closes the device, after which every operation throws
 * ObjectDisposedException.
 */
using System;
using System.Runtime.InteropServices;

namespace FendaFen
{
	public sealed unsafe partial class Device : _obsolete_Device, IDisposable
	{
		public class LutChangedEventArgs : EventArgs
		{
			/// <summary>
			/// Sensor port number, read as an int from the native callback's parameter block.
			/// </summary>
			private int m_sensor_port;

			public LutChangedEventArgs(int sensorPort)
			{
				m_sensor_port = sensorPort;
			}

			public int SensorPort
			{
				get { return m_sensor_port; }
			}
		}

		public class PropertyValueChangedEventArgs : EventArgs
		{
			PropId m_propid;

			public PropertyValueChangedEventArgs(PropId propid)
			{
				m_propid = propid;
			}

			public PropId PropId
			{
				get { return m_propid; }
			}
		}
		public class PropertyInfoChangedEventArgs : EventArgs
		{
			PropId m_propid;

			public PropertyInfoChangedEventArgs(PropId propid)
			{
				m_propid = propid;
			}

			public PropId PropId
			{
				get { return m_propid; }
			}
		}
		public class PropertyAttribsChangedEventArgs : EventArgs
		{
			PropId m_propid;

			public PropertyAttribsChangedEventArgs(PropId propid)
			{
				m_propid = propid;
			}

			public PropId PropId
			{
				get { return m_propid; }
			}
		}


		public delegate void LutChangedEventHandler(object sender, LutChangedEventArgs e);
		public delegate void PropertyValueChangedEventHandler(object sender, PropertyValueChangedEventArgs e);
		public delegate void PropertyInfoChangedEventHandler(object sender, PropertyInfoChangedEventArgs e);
		public delegate void PropertyAttribsChangedEventHandler(object sender, PropertyAttribsChangedEventArgs e);

		/// <summary>
		/// Code for failures that are neither a trigger timeout nor a trigger stall; these codes
		/// are passed as the second argument of this namespace's Exception.
		/// </summary>
		private const int HR_E_FAIL = unchecked((int)0x80004005);
		private const int HR_USB_E_TIMEOUT = unchecked((int)0x80040001);
		private const int HR_USB_E_STALL = unchecked((int)0x80040002);

		/// <summary>
		/// Unmanaged block that holds the weak handle. Its address is what native code gets back as
		/// callback context, so it must stay allocated until the callback is unregistered.
		/// </summary>
		internal NoGcDeviceHandle* mp_nogc_device_handle;
		/// <summary>
		/// False if registration failed; in that case no events are raised and ReleaseDeviceObjects
		/// skips the unregister call.
		/// </summary>
		internal bool m_callbacks_registered;
		/// <summary>
		/// Set by ReleaseDeviceObjects and checked first by every public operation.
		/// </summary>
		internal bool m_disposed;

		/// <summary>
		/// Wraps an open native device and registers its callback, which reaches this Device
		/// through a weak GCHandle so that the finalizer can still run.
		/// </summary>
		internal Device(DalnoVanUsbCamDeviceInternal* fcp_device)
		{
			m_device = fcp_device;
			// Unnamed data slot; each thread sees its own value, so a parked handler exception is
			// visible only on the thread that ran the callback.
			mp_last_callback_exception = System.Threading.Thread.AllocateDataSlot();
			mp_nogc_device_handle = (NoGcDeviceHandle*)Marshal.AllocHGlobal(sizeof(NoGcDeviceHandle));
			mp_nogc_device_handle->m_handle = GCHandle.ToIntPtr(GCHandle.Alloc(this, GCHandleType.Weak));
			// A failed registration does not make the constructor throw; the device still works,
			// only without events.
			m_callbacks_registered = _DalnoVanRetVal.True == NativeMethods.DalnoVanUsbCamRegisterDeviceCallback(fcp_device, DalnoVanUsbCamDelegates.mp_device_callback, mp_nogc_device_handle);
		}

		~Device()
		{
			// The finalizer path goes straight to ReleaseDeviceObjects.
			Dispose(false);
		}

		public void Start()
		{
			if (m_disposed) throw new ObjectDisposedException(this.GetType().FullName);

			// The pointer is copied to a local because m_device is nulled during release; a null
			// pointer without the disposed flag also counts as disposed.
			DalnoVanUsbCamDeviceInternal* dev = m_device;
			if (dev != null)
			{
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamStart(dev))
				{
					// Both flags are queried in turn, so the stall check overrides the timeout
					// check: if both report true, the code is HR_USB_E_STALL.
					var hr = HR_E_FAIL;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout())
					{
						hr = HR_USB_E_TIMEOUT;
					}
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall())
					{
						hr = HR_USB_E_STALL;
					}
					throw new Exception(Marshal.PtrToStringAnsi((IntPtr)NativeMethods.DalnoVanUsbCamGetLastError()), hr);
				}
				// Runs only after the native call succeeded, so a native failure takes precedence
				// over a parked handler exception. The slot is cleared before the throw so the
				// same exception surfaces only once.
				var exn = System.Threading.Thread.GetData(mp_last_callback_exception) as Exception;
				if (exn != null)
				{
					System.Threading.Thread.SetData(mp_last_callback_exception, null);
					throw exn;
				}
			}
			else throw new ObjectDisposedException(this.GetType().FullName);
		}

		public void Stop()
		{
			if (m_disposed) throw new ObjectDisposedException(this.GetType().FullName);

			DalnoVanUsbCamDeviceInternal* dev = m_device;
			if (dev != null)
			{
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamStop(dev))
				{
					var hr = HR_E_FAIL;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout())
					{
						hr = HR_USB_E_TIMEOUT;
					}
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall())
					{
						hr = HR_USB_E_STALL;
					}
					throw new Exception(Marshal.PtrToStringAnsi((IntPtr)NativeMethods.DalnoVanUsbCamGetLastError()), hr);
				}
				var exn = System.Threading.Thread.GetData(mp_last_callback_exception) as Exception;
				if (exn != null)
				{
					System.Threading.Thread.SetData(mp_last_callback_exception, null);
					throw exn;
				}
			}
			else throw new ObjectDisposedException(this.GetType().FullName);
		}

		/// <summary>
		/// Unlike Dispose, which can be called again and then only sets the flag, Close throws when
		/// the device is already released.
		/// </summary>
		public void Close()
		{
			if (m_disposed || m_device == null) throw new ObjectDisposedException(this.GetType().FullName);
			Dispose();
		}

		/// <summary>
		/// Same disposed checks, error mapping and handler exception rethrow as Start. The image
		/// stays locked until UnlockNextImage.
		/// </summary>
		public Image LockNextImage()
		{
			if (m_disposed) throw new ObjectDisposedException(this.GetType().FullName);

			DalnoVanUsbCamDeviceInternal* dev = m_device;
			if (dev != null)
			{
				_DalnoVanImage* image;
				// Errors here take the message and code from LastErrorMessage and LastErrorNumber
				// instead of the trigger timeout and stall mapping.
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamLockNextImage(dev, &image))
				{
					throw new Exception(NativeMethods.LastErrorMessage(), NativeMethods.LastErrorNumber());
				}
				// The image is wrapped before the slot is checked, so a pending handler exception
				// can release it through Dispose instead of returning it.
				var locked = new Image(image, this);
				var exn = System.Threading.Thread.GetData(mp_last_callback_exception) as Exception;
				if (exn != null)
				{
					System.Threading.Thread.SetData(mp_last_callback_exception, null);
					locked.Dispose();
					throw exn;
				}
				return locked;
			}
			else throw new ObjectDisposedException(this.GetType().FullName);
		}

		public void UnlockNextImage(Image image)
		{
			if (m_disposed || m_device == null) throw new ObjectDisposedException(this.GetType().FullName);

			// Both checks use HR_E_FAIL; an image locked by another Device is rejected rather than
			// released here.
			if (image == null) throw new Exception("condition \"image is_not nullptr\" is not met", HR_E_FAIL);
			if (image.mp_owner != this) throw new Exception("Image is not locked by this device", HR_E_FAIL);
			// Unlocking is done by the image's own Dispose.
			image.Dispose();
		}

		public void SoftTrigger()
		{
			if (m_disposed) throw new ObjectDisposedException(this.GetType().FullName);

			DalnoVanUsbCamDeviceInternal* dev = m_device;
			if (dev != null)
			{
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamSoftTrigger(dev))
				{
					var hr = HR_E_FAIL;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout())
					{
						hr = HR_USB_E_TIMEOUT;
					}
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall())
					{
						hr = HR_USB_E_STALL;
					}
					throw new Exception(Marshal.PtrToStringAnsi((IntPtr)NativeMethods.DalnoVanUsbCamGetLastError()), hr);
				}
				var exn = System.Threading.Thread.GetData(mp_last_callback_exception) as Exception;
				if (exn != null)
				{
					System.Threading.Thread.SetData(mp_last_callback_exception, null);
					throw exn;
				}
			}
			else throw new ObjectDisposedException(this.GetType().FullName);
		}

		public void LoadConfig(int id)
		{
			if (m_disposed) throw new ObjectDisposedException(this.GetType().FullName);

			DalnoVanUsbCamDeviceInternal* dev = m_device;
			if (dev != null)
			{
				// The id is cast unchecked, so a negative id wraps: -1 reaches the native call as
				// 4294967295.
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamLoadConfig(dev, (uint)id))
				{
					var hr = HR_E_FAIL;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout())
					{
						hr = HR_USB_E_TIMEOUT;
					}
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall())
					{
						hr = HR_USB_E_STALL;
					}
					throw new Exception(Marshal.PtrToStringAnsi((IntPtr)NativeMethods.DalnoVanUsbCamGetLastError()), hr);
				}
				var exn = System.Threading.Thread.GetData(mp_last_callback_exception) as Exception;
				if (exn != null)
				{
					System.Threading.Thread.SetData(mp_last_callback_exception, null);
					throw exn;
				}
			}
			else throw new ObjectDisposedException(this.GetType().FullName);
		}


		public void SaveConfig(int id)
		{
			if (m_disposed) throw new ObjectDisposedException(this.GetType().FullName);

			DalnoVanUsbCamDeviceInternal* dev = m_device;
			if (dev != null)
			{
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamSaveConfig(dev, (uint)id))
				{
					var hr = HR_E_FAIL;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout())
					{
						hr = HR_USB_E_TIMEOUT;
					}
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall())
					{
						hr = HR_USB_E_STALL;
					}
					throw new Exception(Marshal.PtrToStringAnsi((IntPtr)NativeMethods.DalnoVanUsbCamGetLastError()), hr);
				}
				var exn = System.Threading.Thread.GetData(mp_last_callback_exception) as Exception;
				if (exn != null)
				{
					System.Threading.Thread.SetData(mp_last_callback_exception, null);
					throw exn;
				}
			}
			else throw new ObjectDisposedException(this.GetType().FullName);
		}

		public void DeleteConfig(int id)
		{
			if (m_disposed) throw new ObjectDisposedException(this.GetType().FullName);

			DalnoVanUsbCamDeviceInternal* dev = m_device;
			if (dev != null)
			{
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamDeleteConfig(dev, (uint)id))
				{
					var hr = HR_E_FAIL;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout())
					{
						hr = HR_USB_E_TIMEOUT;
					}
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall())
					{
						hr = HR_USB_E_STALL;
					}
					throw new Exception(Marshal.PtrToStringAnsi((IntPtr)NativeMethods.DalnoVanUsbCamGetLastError()), hr);
				}
				var exn = System.Threading.Thread.GetData(mp_last_callback_exception) as Exception;
				if (exn != null)
				{
					System.Threading.Thread.SetData(mp_last_callback_exception, null);
					throw exn;
				}
			}
			else throw new ObjectDisposedException(this.GetType().FullName);
		}

		public void ResetFrameCounter()
		{
			if (m_disposed) throw new ObjectDisposedException(this.GetType().FullName);

			DalnoVanUsbCamDeviceInternal* dev = m_device;
			if (dev != null)
			{
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamResetFrameCounter(dev))
				{
					var hr = HR_E_FAIL;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout())
					{
						hr = HR_USB_E_TIMEOUT;
					}
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall())
					{
						hr = HR_USB_E_STALL;
					}
					throw new Exception(Marshal.PtrToStringAnsi((IntPtr)NativeMethods.DalnoVanUsbCamGetLastError()), hr);
				}
				var exn = System.Threading.Thread.GetData(mp_last_callback_exception) as Exception;
				if (exn != null)
				{
					System.Threading.Thread.SetData(mp_last_callback_exception, null);
					throw exn;
				}
			}
			else throw new ObjectDisposedException(this.GetType().FullName);
		}

		public event LutChangedEventHandler LutChanged;

		protected void raise_LutChanged(object sender, LutChangedEventArgs e)
		{
			// Copying the delegate first means a handler that unsubscribes on another thread
			// between the null check and the call cannot cause a null invocation; the same pattern
			// is used by every raise_ method below.
			LutChangedEventHandler handler = LutChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public event EventHandler SourceFormatChanged;

		protected void raise_SourceFormatChanged(object sender, EventArgs e)
		{
			EventHandler handler = SourceFormatChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public event PropertyValueChangedEventHandler PropertyValueChanged;

		protected void raise_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
		{
			PropertyValueChangedEventHandler handler = PropertyValueChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public event EventHandler PropertyListChanged;

		protected void raise_PropertyListChanged(object sender, EventArgs e)
		{
			EventHandler handler = PropertyListChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public event EventHandler TargetFormatListChanged;

		protected void raise_TargetFormatListChanged(object sender, EventArgs e)
		{
			EventHandler handler = TargetFormatListChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public event PropertyInfoChangedEventHandler PropertyInfoChanged;

		protected void raise_PropertyInfoChanged(object sender, PropertyInfoChangedEventArgs e)
		{
			PropertyInfoChangedEventHandler handler = PropertyInfoChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public event PropertyAttribsChangedEventHandler PropertyAttribsChanged;

		protected void raise_PropertyAttribsChanged(object sender, PropertyAttribsChangedEventArgs e)
		{
			PropertyAttribsChangedEventHandler handler = PropertyAttribsChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		/// <summary>
		/// Turns a native callback type into the matching event, with this Device as sender. For
		/// the LUT, property value, property info and property attribs types, fcp_callback_params
		/// is read as a pointer to one int; if it is null, that event is skipped.
		/// </summary>
		internal void RaiseEvent(_DalnoVanDeviceCallbackType f_type, void* fcp_callback_params)
		{
			try
			{
				switch (f_type)
				{
					case _DalnoVanDeviceCallbackType.CALLBACK_LUT_CHANGED:
						{
							if (null != fcp_callback_params)
							{
								// For example, a block holding 2 raises LutChanged with SensorPort
								// 2.
								var sensorPort = *(int*)fcp_callback_params;
								raise_LutChanged(this, new LutChangedEventArgs(sensorPort));
							}
							break;
						}
					case _DalnoVanDeviceCallbackType.CALLBACK_SOURCE_FORMAT_CHANGED:
						{
							raise_SourceFormatChanged(this, EventArgs.Empty);
							break;
						}
					case _DalnoVanDeviceCallbackType.CALLBACK_PROPERTY_VALUE_CHANGED:
						{
							if (null != fcp_callback_params)
							{
								// The int is cast to PropId without a range check, so a value
								// PropId does not define still reaches handlers.
								var propid = (PropId)(*(int*)fcp_callback_params);
								raise_PropertyValueChanged(this, new PropertyValueChangedEventArgs(propid));
							}
							break;
						}
					case _DalnoVanDeviceCallbackType.CALLBACK_PROPERTY_LIST_CHANGED:
						{
							raise_PropertyListChanged(this, EventArgs.Empty);
							break;
						}
					case _DalnoVanDeviceCallbackType.CALLBACK_SOURCE_FORMAT_LIST_CHANGED:
						{
							raise_SourceFormatListChanged(this, EventArgs.Empty);
							break;
						}
					case _DalnoVanDeviceCallbackType.CALLBACK_TARGET_FORMAT_LIST_CHANGED:
						{
							raise_TargetFormatListChanged(this, EventArgs.Empty);
							break;
						}
					case _DalnoVanDeviceCallbackType.CALLBACK_PROPERTY_INFO_CHANGED:
						{
							if (null != fcp_callback_params)
							{
								var propid = (PropId)(*(int*)fcp_callback_params);
								raise_PropertyInfoChanged(this, new PropertyInfoChangedEventArgs(propid));
							}
							break;
						}
					case _DalnoVanDeviceCallbackType.CALLBACK_PROPERTY_ATTRIBS_CHANGED:
						{
							if (null != fcp_callback_params)
							{
								var propid = (PropId)(*(int*)fcp_callback_params);
								raise_PropertyAttribsChanged(this, new PropertyAttribsChangedEventArgs(propid));
							}
							break;
						}
					// Callback types not listed here are ignored without error.
					default:
						break;
				}
			}
			catch (System.Exception ex)
			{
				// Only the first handler exception is kept until an operation consumes it; later
				// ones on the same thread are dropped. The original is kept as the inner
				// exception.
				if (System.Threading.Thread.GetData(mp_last_callback_exception) == null)
				{
					System.Threading.Thread.SetData(mp_last_callback_exception, new Exception("An event handler raised an exception", ex));
				}
			}
		}


		#region IDisposable Members

		/// <summary>
		/// The disposing path does the same work as the finalizer path.
		/// </summary>
		private void DoDispose()
		{
			ReleaseDeviceObjects();
		}

		/// <summary>
		/// Unregisters the callback, frees its handle and closes the native device, once.
		/// </summary>
		private void ReleaseDeviceObjects()
		{
			// When m_device is already null, nothing native is released and only the disposed flag
			// is set, so repeated calls are harmless.
			DalnoVanUsbCamDeviceInternal* dev = m_device;
			if (dev != null)
			{
				if (m_callbacks_registered)
				{
					// Unregistering comes before freeing the handle and the block, so native code
					// no longer uses that context once it is freed.
					NativeMethods.DalnoVanUsbCamUnregisterDeviceCallback(dev);
					m_callbacks_registered = false;
				}
				GCHandle.FromIntPtr(mp_nogc_device_handle->m_handle).Free();
				Marshal.FreeHGlobal((IntPtr)mp_nogc_device_handle);
				mp_nogc_device_handle = null;
				// m_device is cleared before the native close, so other members see the device as
				// gone from this point on.
				m_device = null;
				NativeMethods.DalnoVanUsbCamCloseDevice(dev);
			}
			m_disposed = true;
		}

		/// <summary>
		/// Both branches end in ReleaseDeviceObjects; f_disposing only selects whether that goes
		/// through DoDispose.
		/// </summary>
		protected void Dispose([MarshalAs(UnmanagedType.U1)] bool f_disposing)
		{
			if (f_disposing)
			{
				DoDispose();
			}
			else
			{
				ReleaseDeviceObjects();
			}
		}

		/// <summary>
		/// Immediately release all resources
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Finalization is suppressed because the native resources are already released.
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
