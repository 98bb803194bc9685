using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Ixtarex.Aspects;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	[Component("Game Definition/Localization", true)]
	public partial class LocalizationComponent : Component, IDisposable, INativeReference, IFastAccess
	{
		public Culture Culture { get; private set; }
		/// <summary>
		/// Set to true only by InitLanguage, when the detected language is unsupported and more
		/// than one language is supported. SetLanguageAsync clears it. While it is true,
		/// SetLanguageAsync will not return early for a same-language call, and InitLanguage skips
		/// saving the language it picked.
		/// </summary>
		public bool LanguagePromptNeeded { get; private set; }
		public LanguageInfo Language
		{
			get => Culture.Language;
			set
			{
				// A null value falls back to the formatter's DefaultLanguage, then to
				// LanguageInfo.English if the formatter or its default is null. The switch goes
				// through SetLanguage. Culture is still replaced before the setter returns,
				// because SetLanguageAsync runs synchronously up to its first await.
				var lang = value ?? World.GetLocalizationFormatter()?.DefaultLanguage ?? LanguageInfo.English;
				SetLanguage(lang);
			}
		}
		/// <summary>
		/// Holds the "language" and "forcedLanguage" keys. Every read and write uses ?., so with a
		/// null provider nothing is loaded or saved. OnCreate fills it from the World only when it
		/// is still null.
		/// </summary>
		public IDataProvider DataProvider { get; set; }
		/// <summary>
		/// Chooses which shared empty argument set the argument-less FormatString overloads pass
		/// on: emptyDict when true, emptyArray when false.
		/// </summary>
		public bool DefaultArgumentsPassingIsDictionary { get; set; } = true;
		public bool MustFormatArguments { get; set; } = true;

		/// <summary>
		/// Raised after every LanguageChangedAsync handler has finished and before the formatter's
		/// tables are cleaned and the choice is saved. PostLanguageChanged fires last, after
		/// saving.
		/// </summary>
		public event LanguageChangedHandler LanguageChanged;
		internal event LanguageChangedHandler PostLanguageChanged;
		internal event LanguageChangedAsyncHandler LanguageChangedAsync;
		internal delegate Task LanguageChangedAsyncHandler(Culture newCulture);

		public delegate void LanguageChangedHandler(Culture? from, Culture to);

		public LocalizationComponent()
		{
			// The native object is built here, so its handle exists before OnCreate or any other
			// member runs.
			ConstructNative();
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			// Checked up front because InitLanguage and nearly every member below call
			// World.GetLocalizationFormatter() without a null check.
			if (World.GetLocalizationFormatter() == null) throw new Exception("World.GetLocalizationFormatter() cannot be null if you enabled World.GetLocalization()");
			if (DataProvider == null) DataProvider = World.GetDataProvider();
			InitLanguage();
		}

		/// <summary>
		/// A forced language recognised by FindLanguage wins outright. Otherwise the stored
		/// "language" value is used, falling back to the device region, and is then normalised and
		/// matched against what the formatter supports.
		/// </summary>
		public void InitLanguage()
		{
			var deviceRegion = PlatformInfo.DeviceRegion;
			// The second fallback covers a null provider and a stored null value, so both give the
			// device region.
			string language = DataProvider?.Get("language", deviceRegion) ?? PlatformInfo.DeviceRegion;

			// Defaults to an empty string, so a cleared forced language goes to the detection
			// branch unless FindLanguage recognises it.
			string forcedLanguage = DataProvider?.Get<string>("forcedLanguage", "");
			// These prefixes are matched case-insensitively against the start of the code.
			var chineseLangCodes = new List<string>()
			{
				"zh-Hans", "zh-cn", "zh-hk", "zh-mo", "zh-sg", "zh-tw"
			};

			if (LanguageInfo.FindLanguage(forcedLanguage) == null)
			{
				// Traced examples: "zh-TW" matches "zh-tw" and becomes "zh". "zh-XY" matches no
				// listed prefix but starts with "zh-", so it becomes "zt"; this second check is
				// case-sensitive. An unknown "pt-BR" is cut to "pt", and if "pt" is also unknown
				// it becomes "!!". Empty or one-character codes become "!!". An unknown
				// two-character code is left as it is.
				if (string.IsNullOrEmpty(language) || language.Length < 2) { language = "!!"; }
				else if (chineseLangCodes.Any(code => language.StartsWith(code, StringComparison.InvariantCultureIgnoreCase))) { language = "zh"; }
				else if (language.StartsWith("zh-")) { language = "zt"; }
				else if (language.Length > 2 && LanguageInfo.FindLanguage(language) == null)
				{
					language = language.Substring(0, 2);
					if (LanguageInfo.FindLanguage(language) == null) { language = "!!"; }
				}

				// With exactly one supported language, that language is used whatever was
				// detected, and no prompt is flagged.
				if(World.GetLocalizationFormatter().SupportedLanguages.Count == 1)
					language = World.GetLocalizationFormatter().SupportedLanguages.First();
				else if(!World.GetLocalizationFormatter().IsLanguageSupported(LanguageInfo.FindLanguage(language)))
				{
					LanguagePromptNeeded = true;
					// The formatter's default stands in until the user picks a language.
					// SetLanguageAsync will then accept even the same language, because the prompt
					// flag is set.
					language = World.GetLocalizationFormatter().DefaultLanguage.LanguageCode;
				}
				
				Culture = new Culture(language);
				// Saved only when no prompt is pending, so an unconfirmed fallback is never stored
				// as the user's choice.
				if(!LanguagePromptNeeded) { DataProvider?.Set("language", language); DataProvider?.Save();}
			}
			else Culture = new Culture(forcedLanguage);

			// Runs on both branches, so the MenuManager always matches the final Culture.
			SetMenuManagerLanguageThreadSafe(Language.LanguageCode);
		}

		public void ClearForcedLanguage()
		{
			// Only the stored key changes; the current Culture stays as it is until InitLanguage
			// runs again.
			DataProvider?.Set("forcedLanguage", "");
			DataProvider?.Save();
		}

		public void SetForcedLanguage(LanguageInfo lang)
		{
			DataProvider?.Set("forcedLanguage", lang.LanguageCode);
			DataProvider?.Save();
			// SetLanguage also writes "language" when the change goes through, so both keys are
			// saved.
			SetLanguage(lang);
		}

		public void SetLanguage(string languageCode, bool forceUpdate = false)
		{
			SetLanguage(LanguageInfo.FindLanguage(languageCode), forceUpdate);
		}

		public void SetLanguage(LanguageInfo lang, bool forceUpdate = false, bool saveChange = true)
		{
			// Uses the component's CancellationToken. The culture swap and the MenuManager update
			// finish before this returns. Handler waiting, table cleaning, saving and
			// PostLanguageChanged continue once the awaited handlers complete.
			SetLanguageAsync(lang, forceUpdate, CancellationToken, saveChange).FireAndForgetTask();
		}

		public void SilentlySetLanguage(string languageCode)
		{
			// Replaces Culture with no events, no MenuManager update, no saving, and no change to
			// LanguagePromptNeeded.
			Culture = new Culture(LanguageInfo.FindLanguage(languageCode, null));
		}

		public void SilentlySetLanguage(LanguageInfo lang)
		{
			Culture = new Culture(lang);
		}

		public async Task<SetLanguageResult> SetLanguageAsync(LanguageInfo lang, bool forceUpdate, CancellationToken ct, bool saveChange = true)
		{
			// Returns early only when the same language is requested, no force is given, and no
			// prompt is pending.
			if ((!forceUpdate && lang == Language && !LanguagePromptNeeded))
			{
				return SetLanguageResult.SameLanguage;
			}

			// Cancellation is checked only here, before any state changes; cancelling later does
			// not stop the sequence.
			if (ct.IsCancellationRequested)
			{
				return SetLanguageResult.Failed;
			}

			var from = Culture;
			Culture = new Culture(lang);
			// Any successful change counts as the user's answer to a pending prompt.
			LanguagePromptNeeded = false;

			SetMenuManagerLanguageThreadSafe(Language.LanguageCode);

			// If any async handler's task faults, the await rethrows. The new Culture is then
			// already in place, but the later steps (events, table cleaning, saving) do not run.
			await LanguageChangedAsyncTasks(Culture);
			LanguageChanged?.Invoke(from, Culture);
			// Tables are cleaned only after both handler groups have seen the new culture.
			World.GetLocalizationFormatter().CleanTables(Language);

			// Passing saveChange false lets callers switch for the session without changing the
			// stored "language".
			if (saveChange) { DataProvider?.Set("language", lang.LanguageCode); DataProvider?.Save(); }
			PostLanguageChanged?.Invoke(from, Culture);
			return SetLanguageResult.Success;
		}

		private void SetMenuManagerLanguageThreadSafe(string language)
		{
			// The MenuManager call is handed to GameApplication.Instance.Context.Send with a null
			// state; the lambda captures the language code.
			GameApplication.Instance.Context.Send((x) => World.GetApplicationSystem<MenuManager>().SetLanguage(language), null);
		}

		async Task LanguageChangedAsyncTasks(Culture newCulture)
		{
			if (LanguageChangedAsync != null)
			{
				// Each handler is invoked on its own so all its tasks are collected. Invoking the
				// multicast delegate directly would return only the last handler's task.
				var handlers = LanguageChangedAsync.GetInvocationList();
				var tasks = new Task[handlers.Length];
				for (int i=0; i<handlers.Length; i++)
					tasks[i] = ((LanguageChangedAsyncHandler)handlers[i])(newCulture);
				await Task.WhenAll(tasks);
			}
		}

		public StringTable GetTable(string tableId)
		{
			// Always uses the current Language; LoadTable accepts another language.
			return World.GetLocalizationFormatter().GetTable(Language, tableId);
		}

		public StringTable LoadTable(string tableId, LanguageInfo lang = null)
		{
			lang = lang ?? Language;
			return World.GetLocalizationFormatter().LoadTable(lang, tableId);
		}

		public StringTable LoadTable(string tableId, JToken token, LanguageInfo lang = null)
		{
			lang = lang ?? Language;
			return World.GetLocalizationFormatter().LoadTable(lang, tableId, token);
		}

		public bool IsTableLoaded(string tableId)
		{
			return World.GetLocalizationFormatter().IsTableLoaded(Language, tableId);
		}

		/// <summary>
		/// These empty arguments are shared by every instance to avoid allocating on each call, so
		/// they must never be changed.
		/// </summary>
		static readonly Dictionary<string, object> emptyDict = new Dictionary<string, object>();
		static readonly string[] emptyArray = new string[0];

		public string FormatString(LocId locId)
		{
			// For example, FormatString(id) with the default of true becomes FormatString(id,
			// null, emptyDict).
			return DefaultArgumentsPassingIsDictionary ? FormatString(locId, null, emptyDict) : FormatString(locId, null, emptyArray);
		}

		public string FormatString(LocId locId, LocParams locParams)
		{
			return DefaultArgumentsPassingIsDictionary ? FormatString(locId, locParams, emptyDict) : FormatString(locId, locParams, emptyArray);
		}

		public string FormatString(LocId locId, Dictionary<string, object> formatParamsDictionary)
		{
			// Overloads without LocParams pass LocParams.Default. Every overload sends Culture and
			// MustFormatArguments to the formatter.
			return World.GetLocalizationFormatter().FormatString(Culture, locId, LocParams.Default, MustFormatArguments, formatParamsDictionary);
		}

		public string FormatString(LocId locId, params object[] formatParams)
		{
			return World.GetLocalizationFormatter().FormatString(Culture, locId, LocParams.Default, MustFormatArguments, formatParams);
		}

		public string FormatString(LocId locId, LocParams locParams, Dictionary<string, object> formatParamsDictionary)
		{
			return World.GetLocalizationFormatter().FormatString(Culture, locId, locParams, MustFormatArguments, formatParamsDictionary);
		}

		public string FormatString(LocId locId, LocParams locParams, params object[] formatParams)
		{
			return World.GetLocalizationFormatter().FormatString(Culture, locId, locParams, MustFormatArguments, formatParams);
		}

		public string FormatStringWithParamsPredicate(LocId locId, LocParams locParams, Func<LocalizationComponent, bool> predicate)
		{
			return FormatStringWithParamsPredicate(locId, locParams, predicate, emptyArray);
		}

		public string FormatStringWithParamsPredicate(LocId locId, LocParams locParams, Func<LocalizationComponent, bool> predicate, params object[] formatParams)
		{
			// The predicate is invoked once with this component. True keeps locParams; false swaps
			// in LocParams.Default.
			return World.GetLocalizationFormatter().FormatString(Culture, locId, predicate.Invoke(this) ? locParams : LocParams.Default, MustFormatArguments, formatParams);
		}

		public string ApplyFontFromMyLanguage(string str)
		{
			return World.GetLocalizationFormatter().ApplyFontFromLanguage(str, Language);
		}

		public string ApplyFontFromLanguage(string str, LanguageInfo info)
		{
			return World.GetLocalizationFormatter().ApplyFontFromLanguage(str, info);
		}

		public string ApplyFontAsLengthEncode(string str)
		{
			return World.GetLocalizationFormatter().ApplyFontAsLengthEncode(str, Language);
		}

		public string ApplyIdealFont(string str)
		{
			return World.GetLocalizationFormatter().ApplyIdealFont(str);
		}

		public string ApplyVirtualFont(string str, string virutalFont)
		{
			return World.GetLocalizationFormatter().ApplyVirtualFont(str, virutalFont);
		}

		public string ApplyFontSize(string str, int size)
		{
			return World.GetLocalizationFormatter().ApplyFontSize(str, size);
		}

		public string ApplyFontDirection(string str, LocDirection direction)
		{
			return World.GetLocalizationFormatter().ApplyFontDirection(str, direction);
		}

		public string ApplyFontAlignment(string str, LocAlignment alignment)
		{
			return World.GetLocalizationFormatter().ApplyFontAlignment(str, alignment);
		}

		public string FormatNumber(object obj)
		{
			// All number, money, date and duration helpers pass the current Culture to the
			// formatter unchanged.
			return World.GetLocalizationFormatter().FormatNumber(Culture, obj);
		}

		public string FormatNumber(string str)
		{
			return World.GetLocalizationFormatter().FormatNumber(Culture, str);
		}

		public string FormatNumber(long i)
		{
			return World.GetLocalizationFormatter().FormatNumber(Culture, i);
		}

		public string FormatNumber(double f)
		{
			return World.GetLocalizationFormatter().FormatNumber(Culture, f);
		}

		public string FormatMoney(long obj)
		{
			return World.GetLocalizationFormatter().FormatMoney(Culture, obj);
		}

		public string FormatDate(DateTime date, string format = null)
		{
			return World.GetLocalizationFormatter().FormatDate(Culture, date, format);
		}

		public string FormatDate(DateTimeOffset date, string format = null)
		{
			return World.GetLocalizationFormatter().FormatDate(Culture, date, format);
		}

		public string FormatDuration(Time dur, int maxNumberOfUnits = 2)
		{
			return World.GetLocalizationFormatter().FormatDuration(Culture, dur, maxNumberOfUnits);
		}

		public string FormatDuration(TimeSpan dur, int maxNumberOfUnits = 2)
		{
			return World.GetLocalizationFormatter().FormatDuration(Culture, dur, maxNumberOfUnits);
		}

		public string FormatName(string name, LanguageInfo preferredLang = null)
		{
			// preferredLang overrides the current Language only for this call.
			return World.GetLocalizationFormatter().FormatName(preferredLang ?? Language, name);
		}

		public int CountIdsThatContainsFilter(string tableId, string filter)
		{
			return World.GetLocalizationFormatter().CountIdsThatContainsFilter(Culture.Language, tableId, filter);
		}
	}

	public partial class LocalizationComponent : Component, IDisposable, INativeReference
	{
		#region Generated Code
		#pragma warning disable 108, 114

		#region IFastAccess

		/// <summary>
		/// Built lazily and shared by all instances. MethodImplOptions.Synchronized on this static
		/// method locks on the type, so two first calls cannot both build it.
		/// </summary>
		static Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		static protected int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(14) { 
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LocalizationComponent", "LanguageChanged"), 1}, 
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LocalizationComponent", "PostLanguageChanged"), 2}, 
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LocalizationComponent", "LanguageChangedAsync"), 3}, 
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LocalizationComponent", "self"), 4}, 
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LocalizationComponent", "Disposing"), 5}, 
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LocalizationComponent", "autoDestroy"), 6}, 
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LocalizationComponent", "disposed"), 7}, 
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LocalizationComponent", "Language"), 8}, 
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LocalizationComponent", "Culture"), 9}, 
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LocalizationComponent", "LanguagePromptNeeded"), 10}, 
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LocalizationComponent", "DefaultArgumentsPassingIsDictionary"), 11}, 
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LocalizationComponent", "MustFormatArguments"), 12}, 
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LocalizationComponent", "DataProvider"), 13}, 
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LocalizationComponent", "Ixtarex.Engine.INativeReference.Self"), 14}, 
				};
			}
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out var token))
				return Component.aei(fastTokenKey, level + 1);
			// The member id takes the low bits and the level is shifted left by 24. For example,
			// "Culture" at level 1 gives 9 | (1 << 24) = 16777225.
			return token | (level << 24);
		}
		
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A non-zero level is passed on with the level lowered by one; only level 0 is handled
			// by the switch below.
			if (level != 0) { __n93c51a8a61f0a7dde6eca4fe(token, level - 1, value); return; }
			switch (token)
			{
				case 1: LanguageChanged = (LocalizationComponent.LanguageChangedHandler)value; break;
				case 2: PostLanguageChanged = (LocalizationComponent.LanguageChangedHandler)value; break;
				case 3: LanguageChangedAsync = (LocalizationComponent.LanguageChangedAsyncHandler)value; break;
				case 4: self = (IntPtr)value; break;
				case 5: Disposing = (System.Action)value; break;
				case 6: autoDestroy = (bool)value; break;
				case 7: disposed = (bool)value; break;
				// This goes through the Language setter, so it starts a full language change with
				// events, unlike case 9, which only replaces Culture.
				case 8: Language = (LanguageInfo)value; break;
				case 9: Culture = (Culture)value; break;
				case 10: LanguagePromptNeeded = (bool)value; break;
				case 11: DefaultArgumentsPassingIsDictionary = (bool)value; break;
				case 12: MustFormatArguments = (bool)value; break;
				case 13: DataProvider = (IDataProvider)value; break;
				// Self has only a getter, so this token is accepted and ignored.
				case 14: 
					break; 
				default: throw new FastAccessException(token);
			}
		}

		#endregion
		[Ixtarex.Templates.TemplateIgnore]
		IntPtr INativeReference.Self 
		{ 
			// Throws when the handle is zero: before InitSelf runs, or after CloseHandle has
			// released it.
			get => self == IntPtr.Zero ? throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.") : self;
		}
		
		#region IDisposable

		[TemplateIgnore]
		IntPtr self = IntPtr.Zero;
		
		protected event Action Disposing;

		/// <summary>
		/// When autoDestroy is false, the finalizer is suppressed and CloseHandle will never
		/// destruct the handle.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy) GC.SuppressFinalize(this);
		}

		void IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}
		
		public void Dispose() { ((IDisposable)this).Dispose(); }
		
		void CloseHandle()
		{
			// Only an owned handle is destructed. It is then zeroed so later Self access throws. A
			// handle that is not owned stays non-zero.
			if (self != IntPtr.Zero && autoDestroy) 
			{ 
				LocalizationComponent_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		/// <summary>
		/// The Dispose pattern
		/// </summary>
		/// <param name="disposing">if set to <c>true</c> [disposing].</param>
		protected virtual void Dispose2(bool disposing)
		{
			// The disposed flag makes repeated Dispose calls do nothing. The Disposing event is
			// raised only on the explicit disposing path.
			if (!disposed)
			{
				if (disposing) Disposing?.Invoke();
				CloseHandle();
				disposed = true;
			}
		}

		~LocalizationComponent() 
		{ 
			// The finalizer only logs; it does not call Dispose2 or release the native handle.
			Console.WriteLine("WARNING: Object of type LocalizationComponent was not disposed" ); 
		}

		[DllImport("nativeengine", EntryPoint = "LocalizationComponent_Destruct", CallingConvention = CallingConvention.Cdecl)]
		static extern void LocalizationComponent_Destruct(IntPtr self); 

		#endregion
		private bool autoDestroy = true;
		private bool disposed = false;
		
		protected virtual void ConstructNative() 
		{ 
			InitSelf(LocalizationComponent_Construct());
		}
		[DllImport("nativeengine", EntryPoint = "LocalizationComponent_Construct", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr LocalizationComponent_Construct();
		public string GetDeviceLanguageName()
		{
			IntPtr nativeSelf = ((INativeReference)this).Self;
			// Self throws on a disposed object. The returned pointer is read as UTF-8 through the
			// marshaler instance fetched with the "empty" cookie.
			return (string) UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(LocalizationComponent_GetDeviceLanguageName(nativeSelf));
		}
		[DllImport("nativeengine", EntryPoint = "LocalizationComponent_GetDeviceLanguageName", CallingConvention = CallingConvention.Cdecl)]
		static extern System.IntPtr LocalizationComponent_GetDeviceLanguageName(System.IntPtr self);
		#pragma warning restore 108, 114
		#endregion
	}

	public class StringTable
	{
		public string TableId { get; set; }
		/// <summary>
		/// Starts empty rather than null, so lookups work before any entries are loaded.
		/// </summary>
		public Dictionary<string, string> StringMap { get; set; } = new Dictionary<string, string>();
	}

	public class UnitDuration
	{
		public int Amount { get; set; }
		public LocId LocId { get; set; }
	}
	
	public static class LocalizationExtensions
	{
		public static LocalizationComponent GetLocalization(this World world)
		{
			// Returns the World's single global LocalizationComponent.
			return world.GetGlobalComponent<LocalizationComponent>();
		}
	}
}
