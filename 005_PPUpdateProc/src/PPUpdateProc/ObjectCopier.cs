using System.Reflection;

namespace PPUpdateProc
{
    public static class ObjectCopier
    {
        /// <summary>
        /// Copies each public property that can be read and written from source to target.
        /// </summary>
        public static void CopyProperties<T>(T source, T target)
        {
            foreach (PropertyInfo property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.CanWrite)
                {
                    property.SetValue(target, property.GetValue(source, null), null);
                }
            }
        }
    }
}
