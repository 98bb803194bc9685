/*
 * Keeps a lazily created singleton map from app name to FirebaseApp wrapper, with the empty string
 * as the key for a null name, which stands for the default app. Init creates and registers a new
 * app and throws on a duplicate key; a null name and "" share a key. The indexer returns the
 * cached wrapper when there is one. Otherwise it adopts a native app found by name and caches it,
 * and returns null when none exists. IsInitialized also counts native apps not yet wrapped.
 */
using System;
using System.Collections.Generic;

namespace Ixtarex.Firebase.App
{
	public class FirebaseAppManager
	{
		
		private static readonly Lazy<FirebaseAppManager> instance = new Lazy<FirebaseAppManager>(() => new FirebaseAppManager());
		public static FirebaseAppManager Instance { get { return instance.Value; } }
		 
		private FirebaseAppManager()
		{
			
		}
		
		Dictionary<string, FirebaseApp> FirebaseAppList = new Dictionary<string, FirebaseApp>();
		public void Init(FirebaseOptions options = null, string name = null)
		{
			if(!FirebaseAppList.ContainsKey(name??""))
			{
				FirebaseAppList.Add(name??"", new FirebaseApp(options, name));
			}
			else
			{
				throw new InvalidOperationException("FirebaseApp with name : " + (name ?? "DEFAULT_APP") + " already exist !!");
			}
		}
		
		public bool IsInitialized(string name = null)
		{
			return FirebaseAppList.ContainsKey(name??"") || FirebaseApp.GetInstance(name)!=IntPtr.Zero;
		}
		public FirebaseApp DefaultInstance
		{
			get
			{
				return this[(string)null];
			}
			
		}
		
        public FirebaseApp this[string name]
        { 
        	get
			{
				if(FirebaseAppList.ContainsKey(name ?? ""))
				{
					return FirebaseAppList[name ?? ""];
				}
				IntPtr appPtr = FirebaseApp.GetInstance(name); 
				
				if(appPtr==IntPtr.Zero)
				{
					return null;
				}

				var firebaseApp = new FirebaseApp(appPtr); 
				

				FirebaseAppList.Add(name ?? "", firebaseApp);
				return firebaseApp;
				
			}
		}
	}
}
