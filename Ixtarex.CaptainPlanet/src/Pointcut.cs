/*
 * Turns gameplay events into named pointcuts sent to the CaptainPlanet system. Each public method
 * builds a JObject of event fields and passes it with a location string to HandlePointcut.
 * HandlePointcut serializes the payload to JSON and gives it to CRM_TriggerPointcut on the system
 * taken from GameApplication.Instance. OnPointcutTriggered is raised, with the unserialized
 * JObject, only when that call returns true. All members are static, so every caller and
 * subscriber shares one process-wide channel.
 */
using Ixtarex.Engine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Ixtarex.CaptainPlanet
{
	public class Pointcut
	{
		/// <summary>
		/// All handlers of one invocation receive the same JObject instance that was serialized.
		/// </summary>
		public static event Action<String, JObject> OnPointcutTriggered;

		public static void Launch(bool isFirstTime, bool isResumed = false)
		{
			HandlePointcut("launch", new JObject
				{
					{ "first_time", isFirstTime },
					{ "resumed", isResumed },
				}
			);
		}

		public static void Purchase(String item, int quantity, bool isIAP)
		{
			HandlePointcut("purchase", new JObject
				{
					{ "item", item },
					{ "quantity", quantity },
					{ "store", isIAP ? "online" : "offline" },
				}
			);
		}

		public static void LevelUp(int level)
		{
			HandlePointcut("level_up", new JObject
				{
					{ "level", level }
				}
			);
		}

		public static void StartMission(String mission)
		{
			HandlePointcut("start_mission", new JObject
				{
					{ "mission", mission }
				}
			);
		}

		public static void CompleteMission(String mission, bool success)
		{
			// The location string is "finish_mission", even though the method is CompleteMission.
			HandlePointcut("finish_mission", new JObject
				{
					{ "mission", mission },
					{ "success", success },
				}
			);
		}

		public static void AbortMission(String mission)
		{
			HandlePointcut("abort_mission", new JObject
				{
					{ "mission", mission }
				}
			);
		}

		public static void Pause()
		{
			HandlePointcut("pause", new JObject());
		}

		public static void UnlockAchievement(string trophy, bool isFirstTime = true)
		{
			HandlePointcut("unlock_achievement", new JObject
				{
					{ "trophy", trophy },
					{ "first_time", isFirstTime },
				}
			);
		}

		public static void EnterSection(String section)
		{
			HandlePointcut("enter_section", new JObject
				{
					{ "section", section }
				}
			);
		}

		public static void RunOutOfResource(String resource)
		{
			// The resource name goes under the key "item", not "resource".
			HandlePointcut("resource_empty", new JObject
				{
					{ "item", resource }
				}
			);
		}

		public static void ExitSection(string section)
		{
			HandlePointcut("exit_section", new JObject
				{
					{ "section", section }
				}
			);
		}

		public static void UnlockMission(string mission)
		{
			HandlePointcut("unlock_mission", new JObject
				{
					{ "mission", mission }
				}
			);
		}

		public static void SkipMission(string mission)
		{
			HandlePointcut("skip_mission", new JObject
				{
					{ "mission", mission }
				}
			);
		}

		public static void ClosePopUp(string popupID)
		{
			HandlePointcut("close_popup", new JObject
				{
					{ "popup_id", popupID }
				}
			);
		}

		public static void NotEnoughResource(string resource, string itemToBuy)
		{
			// The missing resource is sent as "item" and the wanted purchase as "tobuy".
			HandlePointcut("not_enough_resources", new JObject
				{
					{ "item", resource },
					{ "tobuy", itemToBuy }
				}
			);
		}

		public static void ItemAcquired(string item)
		{
			HandlePointcut("acquire", new JObject
				{
					{ "item", item }
				}
			);
		}

		public static void ItemUsed(string item)
		{
			HandlePointcut("use", new JObject
				{
					{ "item", item }
				}
			);
		}

        /// <summary>
        /// GameApplication.Instance must be set and have a CaptainPlanet system before any pointcut
        /// method runs. The event fires only if CRM_TriggerPointcut accepts the location and there
        /// is at least one subscriber.
        /// </summary>
        private static void HandlePointcut(String location, JObject data)
		{
			if (GameApplication.Instance.GetSystem<CaptainPlanet>().CRM_TriggerPointcut(location, JsonConvert.SerializeObject(data)))
				OnPointcutTriggered?.Invoke(location, data);
		}
	}
}
