/*
 * Helpers for releasing COM runtime wrappers, plus a minimal dispose pattern that subclasses
 * extend. The static overloads swallow every exception, so they can run in cleanup paths without
 * throwing. The instance part only records that Dispose ran; derived classes override
 * Dispose(bool) to free their own resources.
 */
using System;
using System.Runtime.InteropServices;

namespace K3CloudAssistant.Common
{
    public class ComDllBase : IDisposable
    {
        private bool disposed;

        /// <summary>
        /// 释放数组中的COM对象
        /// </summary>
        /// <param name="arr"></param>
        public static void ReleaseComObject(Array arr)
        {
            try
            {
                if (arr == null)
                {
                    return;
                }

                // Nested arrays are walked recursively, so a jagged array of COM objects is fully
                // released. Non-array items go to the object overload, which ignores anything that
                // is not a COM object.
                foreach (object item in arr)
                {
                    if (item is Array)
                    {
                        ReleaseComObject(item as Array);
                    }
                    else
                    {
                        ReleaseComObject(item);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 释放COM对象
        /// </summary>
        /// <param name="comObj"></param>
        public static void ReleaseComObject(object comObj)
        {
            try
            {
                if (comObj != null && Marshal.IsComObject(comObj))
                {
                    // This drops one reference on the runtime wrapper. Callers that obtained the
                    // object more than once may still hold live references.
                    Marshal.ReleaseComObject(comObj);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops. An override should check it, or call
            // the base method, before freeing anything twice.
            if (disposed)
            {
                return;
            }
            disposed = true;
        }
    }
}
