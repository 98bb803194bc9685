/*
 * Reads and writes settings properties in a native preference store through the nativeengine
 * library. LoadPreferences and SavePreferences find every settings component whose type carries
 * AppPreferencesClassAttribute. They pick its public properties that are marked with an attribute
 * derived from AppPreferencesPropertyAttribute and hand each one to LoadProperty or SaveProperty.
 * Those two choose a typed getter or setter from the property's type, and each typed wrapper
 * marshals the key into a UTF-8 native buffer, calls the native entry point and then frees the
 * buffer. A static constructor hooks the application's resume event so that preferences are
 * reloaded whenever the app resumes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.Reflection;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Besides its static preference API, an instance can wrap a native handle set through
    /// InitSelf, which Dispose destroys when autoDestroy is true.
    /// </summary>
    public class AppPreferences : IDisposable, INativeReference
    {
        /// <summary>
        /// Native handle; IntPtr.Zero means it was never set or has been destroyed, and the Self
        /// getter reports that as disposed.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self;
        /// <summary>
        /// Set once Dispose2 has run, so a second Dispose does nothing.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// When false, the native object is owned elsewhere: CloseHandle leaves it alive and
        /// InitSelf suppresses the finalizer.
        /// </summary>
        private bool autoDestroy = true;

        [DllImport("nativeengine", EntryPoint = "AppPreferences_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AppPreferences_Destruct(IntPtr self);

        /// <summary>
        /// The U1 return marshalling reads the native result as one byte, where zero is false and
        /// any other value is true.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "AppPreferences_PreferenceExists", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AppPreferences_PreferenceExists(IntPtr key);

        /// <summary>
        /// Returns a pointer to a native UTF-8 string, which GetPreferenceAsString converts into a
        /// managed string.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "AppPreferences_GetPreferenceAsString", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AppPreferences_GetPreferenceAsString(IntPtr key, IntPtr defaultValue);

        [DllImport("nativeengine", EntryPoint = "AppPreferences_GetPreferenceAsInt", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AppPreferences_GetPreferenceAsInt(IntPtr key, int defaultValue);

        [DllImport("nativeengine", EntryPoint = "AppPreferences_GetPreferenceAsFloat", CallingConvention = CallingConvention.Cdecl)]
        private static extern float AppPreferences_GetPreferenceAsFloat(IntPtr key, float defaultValue);

        [DllImport("nativeengine", EntryPoint = "AppPreferences_GetPreferenceAsBool", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AppPreferences_GetPreferenceAsBool(IntPtr key, [MarshalAs(UnmanagedType.U1)] bool defaultValue);

        /// <summary>
        /// The four setter entry points differ only in the value type: bool here, then int, float
        /// and a UTF-8 string pointer; the managed SetPreference overloads choose between them.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "AppPreferences_SetPreference", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AppPreferences_SetPreference(IntPtr key, [MarshalAs(UnmanagedType.U1)] bool defaultValue);

        [DllImport("nativeengine", EntryPoint = "AppPreferences_SetPreference0", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AppPreferences_SetPreference0(IntPtr key, int defaultValue);

        [DllImport("nativeengine", EntryPoint = "AppPreferences_SetPreference1", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AppPreferences_SetPreference1(IntPtr key, float defaultValue);

        [DllImport("nativeengine", EntryPoint = "AppPreferences_SetPreference2", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AppPreferences_SetPreference2(IntPtr key, IntPtr defaultValue);

        /// <summary>
        /// Runs before the type is first used, so resume-time reloading is hooked only once
        /// something touches AppPreferences, and GameApplication.Instance must already exist at
        /// that point.
        /// </summary>
        static AppPreferences()
        {
            GameApplication.Instance.AppResumed += GameApplication_AppResumed;
        }

        private static void GameApplication_AppResumed()
        {
            LoadPreferences();
        }

        public static void LoadPreferences()
        {
            // Only components whose runtime type carries AppPreferencesClassAttribute take part;
            // other settings components are skipped.
            foreach (var comp in GameApplication.Instance.Settings.AllComponents.OfType<AbstractSettingsComponent>().Where(x => MoreReflection.CustomAttributes(x.GetType()).Any(y => y.AttributeType == typeof(AppPreferencesClassAttribute))))
            {
                Type classType = comp.GetType();
                // Public instance and static members qualify when they carry an attribute deriving
                // from AppPreferencesPropertyAttribute; ToList builds the full list before any
                // property is written.
                foreach (var property in MoreReflection.GetFieldsOrProperties(classType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static).Where(x => x.MemberInfo.CustomAttributes.Any(z => z.AttributeType.IsSubclassOf(typeof(AppPreferencesPropertyAttribute)))).ToList())
                {
                    // Only the component's type is passed on, and LoadProperty looks the component
                    // up again through the settings by that type.
                    LoadProperty(classType, (PropertyInfo)property.MemberInfo);
                }
            }
        }

        public static void SavePreferences()
        {
            // Selection is the same as in LoadPreferences, so every key written here is one that
            // LoadPreferences reads back.
            foreach (var comp in GameApplication.Instance.Settings.AllComponents.OfType<AbstractSettingsComponent>().Where(x => MoreReflection.CustomAttributes(x.GetType()).Any(y => y.AttributeType == typeof(AppPreferencesClassAttribute))))
            {
                Type classType = comp.GetType();
                foreach (var property in MoreReflection.GetFieldsOrProperties(classType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static).Where(x => x.MemberInfo.CustomAttributes.Any(z => z.AttributeType.IsSubclassOf(typeof(AppPreferencesPropertyAttribute)))).ToList())
                {
                    SaveProperty(comp, classType, (PropertyInfo)property.MemberInfo);
                }
            }
        }

        private static void SaveProperty(AbstractSettingsComponent comp, Type classType, PropertyInfo property)
        {
            AppPreferencesPropertyAttribute attr = (AppPreferencesPropertyAttribute)property.GetCustomAttribute(typeof(AppPreferencesPropertyAttribute));
            // A property whose attribute has a null or empty Key is neither saved nor loaded.
            if (string.IsNullOrEmpty(attr.Key))
                return;

            object instance = null;
            object value = null;
            // Static properties are read without an instance, and instance stays null.
            if (property.GetMethod.IsStatic)
            {
                value = property.GetValue(null);
            }
            else
            {
                instance = GameApplication.Instance.Settings.GetComponent(classType);
                if (instance == null)
                    return;
                value = property.GetValue(instance);
            }

            // Values are routed by type: bool goes to the bool setter; float, double and decimal
            // are narrowed to float; any other value type is unboxed as int; reference types go to
            // the string setter. Example: a double 2.5 is stored through SetPreference(key, 2.5f).
            if (MoreReflection.IsValueType(property.PropertyType))
            {
                if (property.PropertyType == typeof(bool))
                    SetPreference(attr.Key, (bool)value);
                else if (property.PropertyType == typeof(float) || property.PropertyType == typeof(double) || property.PropertyType == typeof(decimal))
                    SetPreference(attr.Key, Convert.ToSingle(value));
                else
                    SetPreference(attr.Key, (int)value);
            }
            else
            {
                if (property.PropertyType == typeof(string))
                    SetPreference(attr.Key, (string)value);
                else
                    SetPreference(attr.Key, (string)value);
            }
        }

        /// <summary>
        /// Writes each stored value back into its property, passing a fallback as the default
        /// argument of the native getter.
        /// </summary>
        private static void LoadProperty(Type classType, PropertyInfo property)
        {
            AppPreferencesPropertyAttribute attr = (AppPreferencesPropertyAttribute)property.GetCustomAttribute(typeof(AppPreferencesPropertyAttribute));
            if (string.IsNullOrEmpty(attr.Key))
                return;

            object instance = null;
            object value = null;
            // Static properties take their fallback from the attribute's GetDefaultValue and are
            // set with a null instance, while instance properties pass their current value as the
            // fallback.
            if (property.GetMethod.IsStatic)
            {
                value = attr.GetDefaultValue();
            }
            else
            {
                instance = GameApplication.Instance.Settings.GetComponent(classType);
                if (instance == null)
                    return;
                value = property.GetValue(instance);
            }

            if (MoreReflection.IsValueType(property.PropertyType))
            {
                // This mirrors the routing in SaveProperty, so each key is read with the type it
                // was written with. A decimal is read as a float and cast back, keeping only float
                // precision: 0.123456789m comes back as 0.1234568.
                if (property.PropertyType == typeof(bool))
                    property.SetValue(instance, GetPreferenceAsBool(attr.Key, (bool)value));
                else if (property.PropertyType == typeof(float) || property.PropertyType == typeof(double))
                    property.SetValue(instance, GetPreferenceAsFloat(attr.Key, Convert.ToSingle(value)));
                else if (property.PropertyType == typeof(decimal))
                    property.SetValue(instance, (decimal)GetPreferenceAsFloat(attr.Key, Convert.ToSingle(value)));
                else
                    property.SetValue(instance, GetPreferenceAsInt(attr.Key, (int)value));
            }
            else
            {
                // For a reference type other than string, the fallback is value as string, which
                // is null for anything that is not a string.
                if (property.PropertyType == typeof(string))
                    property.SetValue(instance, GetPreferenceAsString(attr.Key, (string)value));
                else
                    property.SetValue(instance, GetPreferenceAsString(attr.Key, value as string));
            }
        }

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            // Native calls get the handle through this getter, which throws
            // ObjectDisposedException naming the runtime type once the handle is zero.
            get
            {
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        /// <summary>
        /// Raised from Dispose2 before the native handle is destroyed, and only on an explicit
        /// Dispose.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// Takes ownership of a native pointer. With autoDestroy false the finalizer is suppressed
        /// at once, because this object will never destroy that pointer.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destroys the native object at most once, because the handle is zeroed right after the
        /// destructor call; it does nothing when autoDestroy is false.
        /// </summary>
        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                AppPreferences_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Suppressing finalization after Dispose2 keeps the not-disposed warning from printing for
        /// objects that were disposed.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// The order matters: Disposing subscribers still see a live handle, then the handle is
        /// closed and the object is marked disposed.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
                Disposing?.Invoke();

            CloseHandle();
            disposed = true;
        }

        /// <summary>
        /// The finalizer only prints a warning; it does not call Dispose2, so it never destroys the
        /// native object.
        /// </summary>
        ~AppPreferences()
        {
            Console.WriteLine("WARNING: Object of type AppPreferences was not disposed");
        }

        public static bool PreferenceExists(string key)
        {
            // Each wrapper follows one pattern: marshal the key into a native UTF-8 buffer, call
            // the native entry point, then free the buffer.
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeKey = marshaler.MarshalManagedToNative(key);
            bool result = AppPreferences_PreferenceExists(nativeKey);
            marshaler.CleanUpNativeData(nativeKey);
            return result;
        }

        public static string GetPreferenceAsString(string key, string defaultValue)
        {
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeKey = marshaler.MarshalManagedToNative(key);
            IntPtr nativeDefault = marshaler.MarshalManagedToNative(defaultValue);
            // The native result is converted into a managed string before either buffer is freed.
            string result = (string)marshaler.MarshalNativeToManaged(AppPreferences_GetPreferenceAsString(nativeKey, nativeDefault));
            marshaler.CleanUpNativeData(nativeKey);
            marshaler.CleanUpNativeData(nativeDefault);
            return result;
        }

        public static int GetPreferenceAsInt(string key, int defaultValue)
        {
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeKey = marshaler.MarshalManagedToNative(key);
            int result = AppPreferences_GetPreferenceAsInt(nativeKey, defaultValue);
            marshaler.CleanUpNativeData(nativeKey);
            return result;
        }

        public static float GetPreferenceAsFloat(string key, float defaultValue)
        {
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeKey = marshaler.MarshalManagedToNative(key);
            float result = AppPreferences_GetPreferenceAsFloat(nativeKey, defaultValue);
            marshaler.CleanUpNativeData(nativeKey);
            return result;
        }

        public static bool GetPreferenceAsBool(string key, bool defaultValue)
        {
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeKey = marshaler.MarshalManagedToNative(key);
            bool result = AppPreferences_GetPreferenceAsBool(nativeKey, defaultValue);
            marshaler.CleanUpNativeData(nativeKey);
            return result;
        }

        /// <summary>
        /// defaultValue is the value written under key, as in the other SetPreference overloads.
        /// </summary>
        public static void SetPreference(string key, bool defaultValue)
        {
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeKey = marshaler.MarshalManagedToNative(key);
            AppPreferences_SetPreference(nativeKey, defaultValue);
            marshaler.CleanUpNativeData(nativeKey);
        }

        public static void SetPreference(string key, int defaultValue)
        {
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeKey = marshaler.MarshalManagedToNative(key);
            AppPreferences_SetPreference0(nativeKey, defaultValue);
            marshaler.CleanUpNativeData(nativeKey);
        }

        public static void SetPreference(string key, float defaultValue)
        {
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeKey = marshaler.MarshalManagedToNative(key);
            AppPreferences_SetPreference1(nativeKey, defaultValue);
            marshaler.CleanUpNativeData(nativeKey);
        }

        public static void SetPreference(string key, string defaultValue)
        {
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeKey = marshaler.MarshalManagedToNative(key);
            // Both the key and the value are marshalled here, and both buffers are freed after the
            // native call.
            IntPtr nativeValue = marshaler.MarshalManagedToNative(defaultValue);
            AppPreferences_SetPreference2(nativeKey, nativeValue);
            marshaler.CleanUpNativeData(nativeKey);
            marshaler.CleanUpNativeData(nativeValue);
        }
    }
}
