/*
 * Wraps a native library loaded when the object is constructed and exposes its exported functions
 * through the IProxy members. Each member looks up its export by name with FindFunction on every
 * call, turns the pointer into a Cdecl delegate and checks the returned ErrorType. The string
 * getters ask for the size with a null buffer, then fill a buffer of that size. The module handle
 * is the only shared state; Dispose or the finalizer calls the native quit export and then frees
 * the module.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CylaRix.Proxies
{
    /// <summary>
    /// Start needs a non-empty value, which is passed on to the native start call.
    /// </summary>
    public interface IProxy
    {
        string Error { get; }

        string Event { get; }

        string Id { get; }

        void Start(string vid);

        void Stop();
    }

    public class Proxy : IDisposable, IProxy
    {
        /// <summary>
        /// Only a bare file name is given, so the Windows loader's search order decides which copy
        /// is loaded.
        /// </summary>
        private static readonly string LibraryName = "cbwin.dll";

        /// <summary>
        /// Every export lookup goes through this handle, and only Dispose(bool) releases it.
        /// </summary>
        private readonly IntPtr _module;

        /// <summary>
        /// Makes repeated Dispose calls skip quit and FreeLibrary.
        /// </summary>
        private bool _disposed;

        public Proxy()
        {
            _module = LoadLibrary(LibraryName);
            // A zero handle means the load failed; the last Win32 error becomes an HRESULT and is
            // thrown as the matching exception.
            if (_module == IntPtr.Zero)
            {
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization; it
        /// still calls the native quit export.
        /// </summary>
        ~Proxy()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Quit must run before FreeLibrary because its export is looked up in the module.
                // Quit discards its own exceptions, so the module is freed even when quit fails.
                Quit();
                FreeLibrary(_module);
                _disposed = true;
            }
        }

        /// <summary>
        /// Returns null when the native side reports a size of zero. A failed native call gives a
        /// message string instead of an exception, so the other members can put this text into
        /// their exception messages.
        /// </summary>
        public string Error
        {
            get
            {
                string result = null;
                var bufferSize = 0;
                var getError = FindFunction<GetProxyErrorDelegate>(_module, "get_proxy_error");
                // A null buffer makes the native function report the required size through
                // bufferSize.
                var error = getError(null, ref bufferSize);
                if (error != ErrorType.Success)
                {
                    result = $"Failed to get proxy error size with {error}";
                }
                else if (bufferSize > 0)
                {
                    var buffer = new StringBuilder(bufferSize);
                    // Capacity can exceed the request, so the real capacity is passed back as the
                    // room available; a reported size of 12 gives a capacity of at least 12.
                    bufferSize = buffer.Capacity;
                    error = getError(buffer, ref bufferSize);
                    if (error != ErrorType.Success)
                    {
                        result = $"Failed to get proxy error with {error}";
                    }
                    else if (bufferSize > 0)
                    {
                        result = buffer.ToString();
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Follows the same steps as Error: null on zero size and a message string on failure.
        /// </summary>
        public string Event
        {
            get
            {
                string result = null;
                var bufferSize = 0;
                var getEvent = FindFunction<GetProxyEventDelegate>(_module, "get_proxy_event");
                var error = getEvent(null, ref bufferSize);
                if (error != ErrorType.Success)
                {
                    result = $"Failed to get proxy event size with {error}";
                }
                else if (bufferSize > 0)
                {
                    var buffer = new StringBuilder(bufferSize);
                    bufferSize = buffer.Capacity;
                    error = getEvent(buffer, ref bufferSize);
                    if (error != ErrorType.Success)
                    {
                        result = $"Failed to get proxy event with {error}";
                    }
                    else if (bufferSize > 0)
                    {
                        result = buffer.ToString();
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Unlike Error and Event, a failed call or a zero size at either step throws, and the
        /// message adds the native error text read through Error.
        /// </summary>
        public string Id
        {
            get
            {
                var bufferSize = 0;
                var getId = FindFunction<GetProxyIdDelegate>(_module, "get_proxy_id");
                var error = getId(null, ref bufferSize);
                if (error != ErrorType.Success)
                {
                    throw new Exception($"Failed to get proxy id size with {error}: {Error}");
                }

                if (bufferSize == 0)
                {
                    throw new Exception("Failed to get proxy id size");
                }

                var buffer = new StringBuilder(bufferSize);
                bufferSize = buffer.Capacity;
                error = getId(buffer, ref bufferSize);
                if (error != ErrorType.Success)
                {
                    throw new Exception($"Failed to get proxy id with {error}: {Error}");
                }

                if (bufferSize == 0)
                {
                    throw new Exception("Failed to get proxy id");
                }

                return buffer.ToString();
            }
        }

        public void Start(string vid)
        {
            if (string.IsNullOrEmpty(vid))
            {
                throw new ArgumentException("start proxy", nameof(vid));
            }

            // Options are sent as alternating name and value strings, so args.Length is 2 here;
            // each further option adds two entries.
            var args = new[]
            {
                "vid", vid
            };

            var start = FindFunction<StartProxyDelegate>(_module, "start_proxy_optional");
            var error = start(args.Length, args);
            if (error != ErrorType.Success)
            {
                throw new Exception($"Failed to start proxy with {error}: {Error}");
            } 
        }

        public void Stop()
        {
            var stop = FindFunction<StopProxyDelegate>(_module, "stop_proxy");
            // Any code other than Success throws, with the native error text added.
            var error = stop();
            if (error != ErrorType.Success)
            {
                throw new Exception($"Failed to stop proxy with {error}: {Error}");
            }
        }

        /// <summary>
        /// Called only from Dispose(bool). Its return code is ignored, and any exception, including
        /// a failed export lookup, is discarded.
        /// </summary>
        private void Quit()
        {
            try
            {
                var quit = FindFunction<QuitProxyDelegate>(_module, "quit_proxy");
                quit();
            }
            catch
            {
                // ignored
            }
        }

        private static TDelegate FindFunction<TDelegate>(IntPtr module, string name)
            where TDelegate : Delegate
        {
            // look up the function name in the DLL to register it with the appropriate type
            var pointer = GetProcAddress(module, name);
            // A missing export throws from the last Win32 error, so callers never get a delegate
            // built from a zero pointer.
            if (pointer == IntPtr.Zero)
            {
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }

            return Marshal.GetDelegateForFunctionPointer<TDelegate>(pointer);
        }

        /// <summary>
        /// The returned 32-bit int is read directly as ErrorType, so a code outside the four named
        /// values still shows as its number in messages. The StringBuilder crosses as ANSI text in
        /// both directions.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate ErrorType GetProxyErrorDelegate(
            [In, Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer,
            [In, Out, MarshalAs(UnmanagedType.I4)] ref int size);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate ErrorType GetProxyEventDelegate(
            [In, Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer,
            [In, Out, MarshalAs(UnmanagedType.I4)] ref int size);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate ErrorType GetProxyIdDelegate(
            [In, Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer,
            [In, Out, MarshalAs(UnmanagedType.I4)] ref int size);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate ErrorType QuitProxyDelegate();


        /// <summary>
        /// args is marshaled as an array of pointers to ANSI strings, and count tells the native
        /// side how many entries there are.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate ErrorType StartProxyDelegate(
            [In, MarshalAs(UnmanagedType.I4)] int count,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] args);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private delegate ErrorType StopProxyDelegate();

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string name);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FreeLibrary(IntPtr module);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr module, string name);
    }
}
