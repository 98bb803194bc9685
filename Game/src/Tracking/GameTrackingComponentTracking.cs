/*
 * Reports gameplay, economy, purchase and technical events by packing each method's arguments into
 * an anonymous object and passing it, with one TrackingEvents constant per method, to TrackEvent.
 * None of these methods computes, checks or stores anything, so any derived value such as a
 * balance or discount must be worked out by the caller. Nullable enum arguments are turned into a
 * uint, with null becoming 0, while non-nullable enums are passed as the enum itself. The public
 * wrappers in the UI part of this class, UiEvent, HermesMessageReceivedEvent and
 * SingleMissionStartedEvent, forward their arguments to the matching methods here unchanged.
 */
using Ixtarex.Engine;
using Ixtarex.CaptainPlanet;
using Game.Components;
using Game.DataTables;
using Game.Scripts;
using Game.Utils;
using Game.Tracking.DataClasses;
using Game.Online;
using Game.Narrative;

namespace Game.Tracking
{
	public partial class GameTrackingComponent
	{
		/// <summary>
		/// reason is a plain int rather than an enum, so what its values mean rests with the
		/// caller, while interaction_result and purchase_location go out as enum values.
		/// </summary>
		protected void TrackClickOnIapPacks(string content_id, InteractionResult interaction_result, Screen purchase_location, int reason)
		{
			// Each property name is written out on the left of its initializer, so renaming a
			// parameter leaves the payload's property names unchanged; only the left-hand names
			// shape the object.
			TrackEvent(TrackingEvents.CLICK_ON_IAP_PACKS, new
			{
				content_id = content_id,
				interaction_result = interaction_result,
				purchase_location = purchase_location,
				reason = reason
			});
		}

		/// <summary>
		/// Both arguments are non-nullable, so this event never gets the null-to-0 fallback used
		/// elsewhere and always carries real enum values.
		/// </summary>
		protected void TrackCustomization(ItemName character, PoiId poi_id)
		{
			TrackEvent(TrackingEvents.CUSTOMIZATION, new
			{
				character = character,
				poi_id = poi_id
			});
		}

		protected void TrackSingleMissionStarted(ItemName character, int level_id, int level_version, int progress_index)
		{
			// SingleMissionStartedEvent passes levelId, levelVersion and progressIndex straight
			// into these positions in the same order.
			TrackEvent(TrackingEvents.SINGLE_MISSION_STARTED, new
			{
				character = character,
				level_id = level_id,
				level_version = level_version,
				progress_index = progress_index
			});
		}

		/// <summary>
		/// Null enums are sent as 0 so the field is always present as a number.
		/// </summary>
		protected void TrackNarrativeProgress(int action_prompt_count, ItemName? character, Narrative? narrative, PhotoStatus photo_status, PoiId? poi_id)
		{
			// The literal 0 converts to the enum type, so the conditional stays an enum and the
			// uint cast never meets null. For example, a null character gives 0u, and a character
			// whose underlying value is 7 gives 7u. photo_status is non-nullable and is passed as
			// the enum, not as a number.
			TrackEvent(TrackingEvents.NARRATIVE_PROGRESS, new
			{
				action_prompt_count = action_prompt_count,
				character = (uint)(character == null ? 0 : character),
				narrative = (uint)(narrative == null ? 0 : narrative),
				photo_status = photo_status,
				poi_id = (uint)(poi_id == null ? 0 : poi_id)
			});
		}
		
		/// <summary>
		/// Most of the seventeen parameters are ints next to other ints, so two swapped arguments
		/// compile without error and are sent under each other's names.
		/// </summary>
		protected void TrackCurrencySpent(Currency currency, int currency_paid, int free_currency_paid,
			ItemName item_name, int item_number, int item_number_discount_percentage, int level_id,
			int level_version, Narrative? narrative, int oor_hard_currency, int price,
			int price_discount_percentage, int progress_index, Screen purchase_location,
			int purchased_currency_paid, SpendAction spend_action, string transaction_id)
		{
			// Only narrative is optional here and becomes 0 when null; item_name is required,
			// unlike the nullable item names of the income event.
			TrackEvent(TrackingEvents.CURRENCY_SPENT, new
			{
				currency = currency,
				currency_paid = currency_paid,
				free_currency_paid = free_currency_paid,
				item_name = item_name,
				item_number = item_number,
				item_number_discount_percentage = item_number_discount_percentage,
				level_id = level_id,
				level_version = level_version,
				narrative = (uint)(narrative == null ? 0 : narrative),
				oor_hard_currency = oor_hard_currency,
				price = price,
				price_discount_percentage = price_discount_percentage,
				progress_index = progress_index,
				purchase_location = purchase_location,
				purchased_currency_paid = purchased_currency_paid,
				spend_action = spend_action,
				transaction_id = transaction_id
			});
		}

		/// <summary>
		/// The counts are sent exactly as passed, and quest_status and quest_type go out as enum
		/// values with no null handling.
		/// </summary>
		protected void TrackCharacterQuest(ItemName character, int level_id, int number_of_tries, int progress_amount,
			int quest_number, QuestStatus quest_status, QuestType quest_type)
		{
			TrackEvent(TrackingEvents.CHARACTER_QUEST, new
			{
				character = character,
				level_id = level_id,
				number_of_tries = number_of_tries,
				progress_amount = progress_amount,
				quest_number = quest_number,
				quest_status = quest_status,
				quest_type = quest_type
			});
		}
		protected void TrackPiggyBank(int gold_collected, PiggyStatus piggy_status)
		{
			// The trailing comma after piggy_status is allowed in an anonymous object initializer
			// and adds no property.
			TrackEvent(TrackingEvents.PIGGY_BANK, new
			{
				gold_collected = gold_collected,
				piggy_status = piggy_status,
			});
		}
		
		/// <summary>
		/// user_age is passed through without any range check, so whatever value the caller holds,
		/// including 0 or a negative number, is sent.
		/// </summary>
		protected void TrackUserDemographicsInfo(int user_age, UserGender user_gender)
		{
			TrackEvent(TrackingEvents.USER_DEMOGRAPHICS_INFO, new
			{
				user_age = user_age,
				user_gender = user_gender
			});
		}

		/// <summary>
		/// Parameters are in alphabetical order of field name, which differs from the order callers
		/// think of; check each position when calling.
		/// </summary>
		protected void TrackInventoryStatus(int booster_bomb_amount, int booster_columnclearer_amount, int booster_discoball_amount,
			int booster_hammer_amount, int booster_rearrange_amount, int booster_rocket_amount, int booster_rowclearer_amount,
			int booster_skillcharger_amount, int character_amount, GameLanguage game_language, int hard_currency_balance,
			InventoryTrigger inventory_trigger, int items_owned_amount, int photo_amount, int progress_index,
			int purchased_hard_currency_balance, int quests_completed_amount, int soft_currency1_balance, int soft_currency2_balance)
		{
			// Seventeen of the nineteen values are ints, so the compiler catches a misplaced
			// game_language or inventory_trigger but not two swapped amounts.
			TrackEvent(TrackingEvents.INVENTORY_STATUS, new
			{
				booster_bomb_amount = booster_bomb_amount,
				booster_columnclearer_amount = booster_columnclearer_amount,
				booster_discoball_amount = booster_discoball_amount,
				booster_hammer_amount = booster_hammer_amount,
				booster_rearrange_amount = booster_rearrange_amount,
				booster_rocket_amount = booster_rocket_amount,
				booster_rowclearer_amount = booster_rowclearer_amount,
				booster_skillcharger_amount = booster_skillcharger_amount,
				character_amount = character_amount,
				game_language = game_language,
				hard_currency_balance = hard_currency_balance,
				inventory_trigger = inventory_trigger,
				items_owned_amount = items_owned_amount,
				photo_amount = photo_amount,
				progress_index = progress_index,
				purchased_hard_currency_balance = purchased_hard_currency_balance,
				quests_completed_amount = quests_completed_amount,
				soft_currency1_balance = soft_currency1_balance,
				soft_currency2_balance = soft_currency2_balance
			});
		}

		protected void TrackHermesMessageReceived(string gift_source, int hard_currency_earned, int item_amount01, ItemName? item_name01,
			int soft_currency1_earned, int soft_currency2_earned, int soft_currency3_earned, int xp_earned)
		{
			// HermesMessageReceivedEvent gives every argument a default, so a call that sets only
			// gift_source reaches here with every amount 0 and item_name01 null, which is sent as
			// 0 as well.
			TrackEvent(TrackingEvents.HERMES_MESSAGE_RECEIVED, new
			{
				gift_source = gift_source,
				hard_currency_earned = hard_currency_earned,
				item_amount01 = item_amount01,
				item_name01 = (uint)(item_name01 == null ? 0 : item_name01),
				soft_currency1_earned = soft_currency1_earned,
				soft_currency2_earned = soft_currency2_earned,
				soft_currency3_earned = soft_currency3_earned,
				xp_earned = xp_earned
			});
		}

		protected void TrackUiEvent(UiAction ui_action)
		{
			// UiEvent forwards its single argument here, so this is the only place the UI action
			// enters a payload.
			TrackEvent(TrackingEvents.UI_EVENT, new
			{
				ui_action = ui_action,
			});
		}

		/// <summary>
		/// Optional names, criteria and characters are sent as 0 when null.
		/// </summary>
		protected void TrackCurrencyItemIncomes(ItemName? compensated_character, int hard_currency_earned,
			IncomeCriteria? income_criteria, IncomeSource income_source, int income_step,
			int item_amount01, int item_amount02, int item_amount03, int item_amount04,
			int item_amount05, int item_amount06, ItemName? item_name01, ItemName? item_name02,
			ItemName? item_name03, ItemName? item_name04, ItemName? item_name05, ItemName? item_name06, int progress_index,
			int purchased_hard_currency_earned, int soft_currency1_earned, int soft_currency2_earned, string transaction_id)
		{
			// Amounts and names pair by their numeric suffix, so item_amount03 belongs with
			// item_name03. For an unused slot, a null name is sent as 0 and its amount goes out as
			// given; passing null and 0 yields two zeros. compensated_character and
			// income_criteria get the same null-to-0 mapping, while income_source is required and
			// stays an enum.
			TrackEvent(TrackingEvents.CURRENCY_ITEM_INCOMES, new
			{
				compensated_character = (uint)(compensated_character == null ? 0 : compensated_character),
				hard_currency_earned = hard_currency_earned,
				income_criteria = (uint)(income_criteria == null ? 0 : income_criteria),
				income_source = income_source,
				income_step = income_step,
				item_amount01 = item_amount01,
				item_amount02 = item_amount02,
				item_amount03 = item_amount03,
				item_amount04 = item_amount04,
				item_amount05 = item_amount05,
				item_amount06 = item_amount06,
				item_name01 = (uint)(item_name01 == null ? 0 : item_name01),
				item_name02 = (uint)(item_name02 == null ? 0 : item_name02),
				item_name03 = (uint)(item_name03 == null ? 0 : item_name03),
				item_name04 = (uint)(item_name04 == null ? 0 : item_name04),
				item_name05 = (uint)(item_name05 == null ? 0 : item_name05),
				item_name06 = (uint)(item_name06 == null ? 0 : item_name06),
				progress_index = progress_index,
				purchased_hard_currency_earned = purchased_hard_currency_earned,
				soft_currency1_earned = soft_currency1_earned,
				soft_currency2_earned = soft_currency2_earned,
				transaction_id = transaction_id
			});
		}

		/// <summary>
		/// Both earned and balance amounts are taken as given; this method does no adjustment.
		/// </summary>
		protected void TrackIapPackPurchased(string content_currency_code, string content_id, string country_code,
			IapAction iap_action, string original_content_id, float price_paid, int price_promo_percentage,
			int progress_index, Screen purchase_location, int purchased_hard_currency_balance, int purchased_hard_currency_earned,
			int quantity_promo_percentage, int soft_currency1_balance, int soft_currency1_earned, int soft_currency2_balance,
			int soft_currency2_earned, long soft_currency3_balance, int soft_currency3_earned, string store_certificate,
			int transaction_cid, string transaction_id, int transaction_sku)
		{
			// soft_currency3_balance is a long while the other balances are ints, and price_paid
			// is a float, so each property keeps the type of its parameter. transaction_id is a
			// string, while transaction_cid and transaction_sku are ints.
			TrackEvent(TrackingEvents.IAP_PACK_PURCHASED, new
			{
				content_currency_code = content_currency_code,
				content_id = content_id,
				country_code = country_code,
				iap_action = iap_action,
				original_content_id = original_content_id,
				price_paid = price_paid,
				price_promo_percentage = price_promo_percentage,
				progress_index = progress_index,
				purchase_location = purchase_location,
				purchased_hard_currency_balance = purchased_hard_currency_balance,
				purchased_hard_currency_earned = purchased_hard_currency_earned,
				quantity_promo_percentage = quantity_promo_percentage,
				soft_currency1_balance = soft_currency1_balance,
				soft_currency1_earned = soft_currency1_earned,
				soft_currency2_balance = soft_currency2_balance,
				soft_currency2_earned = soft_currency2_earned,
				soft_currency3_balance = soft_currency3_balance,
				soft_currency3_earned = soft_currency3_earned,
				store_certificate = store_certificate,
				transaction_cid = transaction_cid,
				transaction_id = transaction_id,
				transaction_sku = transaction_sku
			});
		}

		/// <summary>
		/// The parameter named win_steak_level fills the property win_streak_level, so the payload
		/// name comes from the left-hand side and not from the parameter.
		/// </summary>
		protected void TrackSingleMissionPlayed(ItemName character, int columnclearer_use_count,
			int extra_moves_count, int hammer_use_count, int level_id, int level_version,
			int moves_left, int moves_start, int moves_with_skill_charged, int objective_progress_1,
			int objective_progress_2, int objective_progress_3, ObjectiveStatus objective_status_1,
			ObjectiveStatus? objective_status_2, ObjectiveStatus? objective_status_3,
			int post_progress_level, ItemName? pre_level_booster01, ItemName? pre_level_booster02,
			ItemName? pre_level_booster03, ItemName? pre_level_booster04, int progress_index,
			int rearrange_use_count, Result result, int rowclearer_use_count, int skill_charge_count,
			int skill_use_count,int time_spent, int token_collected_amount,
			int token_spawn_amount, int win_steak_level,WinStreakEventType? win_streak_event_type)
		{
			// objective_status_1 is required and sent as its enum value, while objective_status_2
			// and objective_status_3 are nullable and sent as uint. The three statuses therefore
			// go out in different forms: if the last two are null, both become 0u. Each of the
			// four pre-level booster slots follows the same null-to-0 rule.
			TrackEvent(TrackingEvents.SINGLE_MISSION_PLAYED, new
			{
				character = character,
				columnclearer_use_count = columnclearer_use_count,
				extra_moves_count = extra_moves_count,
				hammer_use_count = hammer_use_count,
				level_id = level_id,
				level_version = level_version,
				moves_left = moves_left,
				moves_start = moves_start,
				moves_with_skill_charged = moves_with_skill_charged,
				objective_progress_1 = objective_progress_1,
				objective_progress_2 = objective_progress_2,
				objective_progress_3 = objective_progress_3,
				objective_status_1 = objective_status_1,
				objective_status_2 = (uint)(objective_status_2 == null ? 0 : objective_status_2),
				objective_status_3 = (uint)(objective_status_3 == null ? 0 : objective_status_3),
				post_progress_level = post_progress_level,
				pre_level_booster01 = (uint)(pre_level_booster01 == null ? 0 : pre_level_booster01),
				pre_level_booster02 = (uint)(pre_level_booster02 == null ? 0 : pre_level_booster02),
				pre_level_booster03 = (uint)(pre_level_booster03 == null ? 0 : pre_level_booster03),
				pre_level_booster04 = (uint)(pre_level_booster04 == null ? 0 : pre_level_booster04),
				progress_index = progress_index,
				rearrange_use_count = rearrange_use_count,
				result = result,
				rowclearer_use_count = rowclearer_use_count,
				skill_charge_count = skill_charge_count,
				skill_use_count = skill_use_count,
				time_spent = time_spent,
				token_collected_amount = token_collected_amount,
				token_spawn_amount = token_spawn_amount,
				win_streak_level = win_steak_level,
				win_streak_event_type = (uint)(win_streak_event_type == null ? 0 : win_streak_event_type)
			});
		}
		
		/// <summary>
		/// connection_status is a plain int, so what its values mean is not fixed by any enum in
		/// this code.
		/// </summary>
		protected void TrackGameServerConnectionStatus(string connection_details,int connection_status)
		{
			TrackEvent(TrackingEvents.GAME_SERVER_CONNECTION_STATUS, new
			{
				connection_details = connection_details,
				connection_status = connection_status
			});
		}
		
		protected void TrackPowerUps(int bomb_bomb_combo_triggered, int bomb_discoball_combo_triggered,
			int bomb_generated, int bomb_triggered, int discoball_discoball_combo_triggered,
			int discoball_generated, int discoball_triggered, int horizontal_rocket_generated,
			int horizontal_rocket_triggered, int level_id, int level_version, int progress_index,
			int rocket_bomb_combo_triggered, int rocket_discoball_combo_triggered,
			int rocket_rocket_combo_triggered, int vertical_rocket_generated, int vertical_rocket_triggered)
		{
			// All seventeen values are ints with no nullable handling, so every counter must be
			// supplied, with 0 where nothing happened.
			TrackEvent(TrackingEvents.POWER_UPS, new
			{
				bomb_bomb_combo_triggered = bomb_bomb_combo_triggered,
				bomb_discoball_combo_triggered = bomb_discoball_combo_triggered,
				bomb_generated = bomb_generated,
				bomb_triggered = bomb_triggered,
				discoball_discoball_combo_triggered = discoball_discoball_combo_triggered,
				discoball_generated = discoball_generated,
				discoball_triggered = discoball_triggered,
				horizontal_rocket_generated = horizontal_rocket_generated,
				horizontal_rocket_triggered = horizontal_rocket_triggered,
				level_id = level_id,
				level_version = level_version,
				progress_index = progress_index,
				rocket_bomb_combo_triggered = rocket_bomb_combo_triggered,
				rocket_discoball_combo_triggered = rocket_discoball_combo_triggered,
				rocket_rocket_combo_triggered = rocket_rocket_combo_triggered,
				vertical_rocket_generated = vertical_rocket_generated,
				vertical_rocket_triggered = vertical_rocket_triggered
			});
		}

		protected void TrackTutorialInteraction(TutorialAction tutorial_action, TutorialProgress tutorial_progress)
		{
			TrackEvent(TrackingEvents.TUTORIAL_INTERACTION, new
			{
				tutorial_action = tutorial_action,
				tutorial_progress = tutorial_progress
			});
		}

		/// <summary>
		/// Amounts are sent as given; sign handling is done by the caller.
		/// </summary>
		protected void TrackIapRefund(string content_currency_code, string content_id, string country_code, int hard_currency_refunded,
			int item_amount01, int item_amount02, int item_amount03, int item_amount04, int item_amount05, ItemName item_refunded01, ItemName item_refunded02,
			ItemName item_refunded03, ItemName item_refunded04, ItemName item_refunded05, float price_paid,
			int progress_index, RefundReason refund_reason, int soft_currency1_refunded,
			int soft_currency2_refunded, int soft_currency3_refunded, string transaction_id)
		{
			// Unlike the income event, the five refunded item names are non-nullable, so every
			// slot needs a real ItemName value and none is replaced by 0.
			TrackEvent(TrackingEvents.IAP_REFUND, new
			{
			content_currency_code = content_currency_code,
			content_id = content_id,
			country_code = country_code,
			hard_currency_refunded = hard_currency_refunded,
			item_amount01 = item_amount01,
			item_amount02 = item_amount02,
			item_amount03 = item_amount03,
			item_amount04 = item_amount04,
			item_amount05 = item_amount05,
			item_refunded01 = item_refunded01,
			item_refunded02 = item_refunded02,
			item_refunded03 = item_refunded03,
			item_refunded04 = item_refunded04,
			item_refunded05 = item_refunded05,
			price_paid = price_paid,
			progress_index = progress_index,
			refund_reason = refund_reason,
			soft_currency1_refunded = soft_currency1_refunded,
			soft_currency2_refunded = soft_currency2_refunded,
			soft_currency3_refunded = soft_currency3_refunded,
			transaction_id = transaction_id
			});
		}

		protected void TrackTimeLimitedEventsStatusClient(int final_score, TleActions tle_actions, string tle_event_id,
			int tle_event_id_version, TleType tle_type)
		{
			// The event is identified by the string tle_event_id together with the separate int
			// tle_event_id_version; final_score is sent as given.
			TrackEvent(TrackingEvents.TIME_LIMITED_EVENTS_STATUS_CLIENT, new
			{
				final_score = final_score,
				tle_actions = tle_actions,
				tle_event_id = tle_event_id,
				tle_event_id_version = tle_event_id_version,
				tle_type = tle_type,
			});
		}

		/// <summary>
		/// A null asset name is sent as 0.
		/// </summary>
		protected void TrackDlcEvent(int current_toc, int error_code, string error_description, DlcAssetName? name, DlcTrigger trigger)
		{
			// A non-null name is sent as its underlying value cast to uint, while trigger stays an
			// enum; current_toc and error_code are plain ints passed through.
			TrackEvent(TrackingEvents.DLC_EVENT, new
			{
				current_toc = current_toc,
				error_code = error_code,
				error_description = error_description,
				name = (uint)(name== null ? 0 : name),
				trigger = trigger
			});
		}
	}
}
