/*
 * Keeps player flags in the JSON object inherited from LocalStorageComponent, and each property
 * setter stores its value and saves straight away. Load first parses the file as plain JSON and,
 * if that throws, asks the CaptainPlanet system to decrypt the text and parses the result. When
 * the file is missing, empty or unreadable, Load starts from an empty object. Save encrypts the
 * whole serialized object, so a file that held plain JSON is written back encrypted on the next
 * successful save.
 */
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;

namespace Game.Components
{
    [Component("Components/EncryptableLocalStorageComponent")]
    public class EncryptableLocalStorageComponent : LocalStorageComponent
    {
        /// <summary>
        /// Notification popup has been accepted by the player
        /// </summary>
        public bool NotificationPopupAccepted
        {
            get { return Get<bool>(nameof(NotificationPopupAccepted), false); }
            set
            {
                Set(nameof(NotificationPopupAccepted), value);
                Save();
            }
        }

        public string NotificationPopupFatigue
        {
            // The default is MinValue formatted with the current culture, so
            // NotificationPopupFatigueDate can parse it back to MinValue.
            get { return Get<string>(nameof(NotificationPopupFatigue), DateTimeOffset.MinValue.ToString()); }
            set
            {
                Set(nameof(NotificationPopupFatigue), value);
                Save();
            }
        }

        public DateTimeOffset NotificationPopupFatigueDate
        {
            get
            {
                // The parse result is ignored: on failure result keeps default(DateTimeOffset),
                // which equals MinValue, so an unparseable string reads the same as an unset one.
                _ = DateTimeOffset.TryParse(NotificationPopupFatigue, out DateTimeOffset result);
                return result;
            }
        }

        public bool IsFirstAppLaunch
        {
            get { return Get<bool>(nameof(IsFirstAppLaunch), true); }
            set
            {
                Set(nameof(IsFirstAppLaunch), value);
                Save();
            }
        }

        public string LotteryWheelNotificationShowTime
        {
            // The null-coalesce covers a key stored with an explicit null, so callers always get a
            // string.
            get { return Get<string>(nameof(LotteryWheelNotificationShowTime), string.Empty) ?? string.Empty; }
            set
            {
                Set(nameof(LotteryWheelNotificationShowTime), value);
                Save();
            }
        }

        public bool ForceResetAgeGate
        {
            get { return Get<bool>(nameof(ForceResetAgeGate), false); }
            set
            {
                Set(nameof(ForceResetAgeGate), value);
                Save();
            }
        }

        public bool IsParentalInfoShown
        {
            get { return Get<bool>(nameof(IsParentalInfoShown), false); }
            set
            {
                Set(nameof(IsParentalInfoShown), value);
                Save();
            }
        }

        public override bool Load()
        {
            // A missing file is not an error; the component starts with an empty object and
            // reports false.
            if (!SaveStream.Exists(FileName))
            {
                mData = new JObject();
                return false;
            }

            string fileContents = SaveStream.ReadAllText(FileName);

            // An empty file skips parsing, so mData keeps whatever it already held and the null
            // check below decides the result.
            if (!string.IsNullOrEmpty(fileContents))
            {
                try
                {
                    mData = JObject.Parse(fileContents);
                }
                catch (Exception)
                {
                    // A parse failure is taken to mean the text is encrypted; DecryptData returns
                    // a native string that must be freed here.
                    IntPtr decryptedString = GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().DecryptData(fileContents);
                    try
                    {
                        fileContents = MoreMarshal.NativeStringToString(decryptedString);
                        mData = JObject.Parse(fileContents);
                    }
                    catch (Exception)
                    {
                        // failed to convert
                    }
                    finally
                    {
                        // The native buffer is freed whether conversion and parsing succeed or
                        // throw.
                        MoreMarshal.DestroyNativeString(decryptedString);
                    }
                }
            }

            // Reached with null when decryption did not yield valid JSON, or when an empty file is
            // read before any data exists.
            if (mData == null)
            {
                mData = new JObject();
                return false;
            }

            return true;
        }

        public override bool Save()
        {
            if (!Enabled)
                return false;

            if (mData == null)
                return false;

            using (SaveStream fileStream = SaveStream.OpenWrite(FileName))
            {
                // The JSON text is encrypted as a whole and the native result is copied into a
                // managed string before being written.
                IntPtr encryptedData = GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().EncryptData(mData.ToString());
                try
                {
                    string writeStr = MoreMarshal.NativeStringToString(encryptedData);
                    fileStream.Write(writeStr);
                }
                finally
                {
                    MoreMarshal.DestroyNativeString(encryptedData);
                }
                return true;
            }
        }
    }
}
