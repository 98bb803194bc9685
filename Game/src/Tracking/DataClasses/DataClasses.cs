using System;
using System.Linq;
using Game.Characters;
using Game.DataTables;
using Game.Items;
using Game.Levels;
using Game.Online;
using Game.Scripts;
using Game.Scripts.Conditions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixtarex.Engine;
using Ixtarex.Util;
using static Game.Tracking.GameTrackingComponent;

namespace Game.Tracking.DataClasses
{
    /// <summary>
    /// This event is triggered with each quest that the player receives (with the exception of the Moment of Truth), as well as the quest progress after reaching certain thresholds, and when the quest is completed. It contains information regarding the character(s) used and the level on which the progress is achieved.
    /// </summary>
    public class CharacterQuestArgs
    {
        /// <summary>
        ///  Character of the quest
        /// </summary>
        public ItemName character = ItemName.C_MERLIN;
        /// <summary>
        /// Progress index, post progress level index, or next side progress event number
        /// </summary>
        public int level_id = 0;
        /// <summary>
        /// The number of tries executed so far at this level until achieving the current progress
        /// </summary>
        public int number_of_tries = 0;
        /// <summary>
        /// The progress amount of the excute quest
        /// </summary>
        public int progress_amount = 0;
        /// <summary>
        /// The quest number count
        /// </summary>
        public int quest_number = 0;
        /// <summary>
        /// The type of the quest
        /// </summary>
        public QuestType quest_type = QuestType.USE_SKILL;
        /// <summary>
        /// The quest completed status
        /// </summary>
        public QuestStatus quest_status = QuestStatus.STARTED;
    }

    /// <summary>
    /// This event is triggered when each gained income ends.
    /// </summary>
    public class CurrencyItemIncomeArgs
    {
        /// <summary>
        /// The income step
        /// </summary>
        public int income_step = 0;

        /// <summary>
        /// The progress index
        /// </summary>
        public int progress_index = 0;

        /// <summary>
        /// The gold earned
        /// </summary>
        public int gold_earned = 0;

        /// <summary>
        /// The lives earned
        /// </summary>
        public int lives_earned = 0;

        /// <summary>
        /// The action points earned
        /// </summary>
        public int action_points_earned = 0;

        /// <summary>
        /// The purchased hard currency earned
        /// </summary>
        public int purchased_hard_currency_earned = 0;

        /// <summary>
        /// The character who compensated the income
        /// </summary>
        public ItemName compensated_character;

        /// <summary>
        /// The income criteria
        /// </summary>
        public IncomeCriteria income_criteria = IncomeCriteria.INCOME_START;

        /// <summary>
        /// The origin of the income step.
        /// </summary>
        public IncomeSource income_source = IncomeSource.IS_INVALID;

        /// <summary>
        /// The item name of the first item gained (can be special character).
        /// </summary>
        public ItemName item_name01 = ItemName.ITEM_INVALID;

        /// <summary>
        /// The amount of the first item gained.
        /// </summary>
        public int item_amount01 = 0;

        /// <summary>
        /// The item name of the second item gained (can be special character).
        /// </summary>
        public ItemName item_name02 = ItemName.ITEM_INVALID;

        /// <summary>
        /// The amount of the second item gained.
        /// </summary>
        public int item_amount02 = 0;

        /// <summary>
        /// The item name of the third item gained (can be special character).
        /// </summary>
        public ItemName item_name03 = ItemName.ITEM_INVALID;

        /// <summary>
        /// The amount of the third item gained.
        /// </summary>
        public int item_amount03 = 0;

        /// <summary>
        /// The item name of the fourth item gained (can be special character).
        /// </summary>
        public ItemName item_name04 = ItemName.ITEM_INVALID;

        /// <summary>
        /// The amount of the fourth item gained.
        /// </summary>
        public int item_amount04 = 0;

        /// <summary>
        /// The item name of the fifth item gained (can be special character).
        /// </summary>
        public ItemName item_name05 = ItemName.ITEM_INVALID;

        /// <summary>
        /// The amount of the fifth item gained.
        /// </summary>
        public int item_amount05 = 0;

        /// <summary>
        /// The item name of the sixth item gained (can be special character).
        /// </summary>
        public ItemName item_name06 = ItemName.ITEM_INVALID;

        /// <summary>
        /// The amount of the sixth item gained.
        /// </summary>
        public int item_amount06 = 0;

        /// <summary>
        /// The transaction id
        /// </summary>
        public string transaction_id = "";
    }

    /// <summary>
    /// This event tracks the acquisition of hard currency and items purchased through the store (including offers), either with hard or soft currency.
    /// </summary>
    public class CurrencySpentArgs
    {
        /// <summary>
        /// The currency spent type (can be hard or soft)
        /// </summary>
        public Currency currency { get; private set; }

        /// <summary>
        /// The amount of currency paid
        /// </summary>
        public int currency_paid { get; private set; }

        /// <summary>
        /// The number of times the item has been bought or earned. This should count both the times that the item was purchased or earned outside of any level and also inside of a level. If it's the first time the item is bought, the value should be 1. If it's the second time, the value should be 2 and so on.
        /// </summary>
        public int item_number;

        /// <summary>
        /// Level in which the purchase was made. If purchased in a location where no level is being played, send -1.
        /// </summary>
        public int level_id;
        /// <summary>
        /// The name of the item that's being spent, e.g. C_GENTLEMAN_PIG. The list appears in section 8.1 of this document.
        /// </summary>
        public ItemName item_name = ItemName.ITEM_INVALID;

        /// <summary>
        /// This is the amount of hard currency the player has before the purchase.
        /// </summary>
        public int oor_hard_currency = 0;

        /// <summary>
        /// The price of the item being spent. It equals currency_paid.
        /// </summary>
        public int price;

        /// <summary>
        /// Screen name/identifier or element where the purchase was done.
        /// </summary>
        public Screen purchase_location = Screen.GOLD_DIALOG;

        /// <summary>
        /// Location of the PoI in which the currency was spent
        /// </summary>
        public int progress_index = 0;

        /// <summary>
        /// The action category for what caused the currency/item spent. For example, if you’re spending currency in order to continue the story you are in, that would be part of the “narrative” action category.
        /// </summary>
        public SpendAction spend_action = SpendAction.NARRATIVE_PROGRESS;

        /// <summary>
        /// This is the narrative id that triggered the propmt. Ids can be found in section 10.
        /// </summary>
        public string narrative_id;

        /// <summary>
        /// Diamonds used to buy.
        /// </summary>
        public int free_currency_paid = 0;

        /// <summary>
        /// Gold used to buy.
        /// </summary>
        public int purchased_currency_paid = 0;

        /// <summary>
        /// The level version - the value is incremented each time there’s an update of the level, variation or objectives. Example: if at install time we use level version 030 (or 0, older users will have 0 as default) and we make changes to level 15, and show those changes to a percentage of the player base, this number will be 030. In some cases we may decide to update only the objectives without changing any other part of the level. The version is incremented each time there’s an update of the level, variation or objectives. This version is maintained locally (if the user gets the live update, the value should be updated to whatever value comes from the client) and should be logged with this same value when the user plays such live update. Three digit number (1 to 999). Default: 0.
        /// e.g. for first version, it should be set to 001, for second version, it should be set to 002, etc. 
        /// </summary>
        public int level_version = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="currency">The currency spent</param>
        /// <param name="currency_paid">The amount of currency paid</param>
        public CurrencySpentArgs(Currency currency, int currency_paid)
        {
            // The currency and the amount paid have private setters, so this constructor is the
            // only place they are set; the public fields below stay open for the purchase callback
            // to fill in.
            this.currency = currency;
            // The price field is documented as equal to this amount but is not copied from it
            // here, so whoever fills in the event sets price separately.
            this.currency_paid = currency_paid;
        }
    }

    /// <summary>
    /// This event is triggered when an in-app purchase is refunded.
    /// </summary>
    public class IAPRefundArgs
    {
        /// <summary>
        /// The amount of hard currency received in rewards that is being refunded
        /// </summary>
        public int hard_currency_refunded;

        /// <summary>
        /// The price of the original purchase. (e.g. “3.99”)
        /// </summary>
        public float price_paid;

        /// <summary>
        /// The gold earned
        /// </summary>
        public int gold_earned = 0;

        /// <summary>
        /// The lives earned
        /// </summary>
        public int lives_earned = 0;

        /// <summary>
        /// The action points earned
        /// </summary>
        public int action_points_earned = 0;

        /// <summary>
        /// ISO code for the currency used.
        /// </summary>
        public string currency_code = "";

        /// <summary>
        /// The product id of the refunded purchase.
        /// </summary>
        public string content_id = "";

        /// <summary>
        /// The first item being refunded, if any. (if the order of an item in the content didn't match that of the production server until this version, the order should be corrected here as well)
        /// </summary>
        public int item_amount01 = 0;

        /// <summary>
        /// The second item being refunded, if any. (if the order of an item in the content didn't match that of the production server until this version, the order should be corrected here as well)
        /// </summary>
        public int item_amount02 = 0;

        /// <summary>
        /// The third item being refunded, if any. (if the order of an item in the content didn't match that of the production server until this version, the order should be corrected here as well)
        /// </summary>
        public int item_amount03 = 0;

        /// <summary>
        /// The fourth item being refunded, if any. (if the order of an item in the content didn't match that of the production server until this version, the order should be corrected here as well)
        /// </summary>
        public int item_amount04 = 0;

        /// <summary>
        /// The fifth item being refunded, if any. (if the order of an item in the content didn't match that of the production server until this version, the order should be corrected here as well)
        /// </summary>
        public int item_amount05 = 0;

        /// <summary>
        ///The first item being refunded, if any. (if the order of an item in the content didn't match that of the production server until this version, the order should be corrected here as well)
        /// </summary>
        public ItemName item_refunded01 = ItemName.ITEM_INVALID;

        /// <summary>
        /// The second item being refunded, if any. (if the order of an item in the content didn't match that of the production server until this version, the order should be corrected here as well)
        /// </summary>
        public ItemName item_refunded02 = ItemName.ITEM_INVALID;

        /// <summary>
        /// The third item being refunded, if any. (if the order of an item in the content didn't match that of the production server until this version, the order should be corrected here as well)
        /// </summary>
        public ItemName item_refunded03 = ItemName.ITEM_INVALID;

        /// <summary>
        /// The fourth item being refunded, if any. (if the order of an item in the content didn't match that of the production server until this version, the order should be corrected here as well)
        /// </summary>
        public ItemName item_refunded04 = ItemName.ITEM_INVALID;

        /// <summary>
        /// The fifth item being refunded, if any. (if the order of an item in the content didn't match that of the production server until this version, the order should be corrected here as well)
        /// </summary>
        public ItemName item_refunded05 = ItemName.ITEM_INVALID;

        /// <summary>
        /// The amount of soft_currency_1 refunded
        /// </summary>
        public int soft_currency1_refunded = 0;

        /// <summary>
        /// The amount of soft_currency_2 refunded
        /// </summary>
        public int soft_currency2_refunded = 0;

        /// <summary>
        /// The amount of soft_currency_3 refunded
        /// </summary>
        public int soft_currency3_refunded = 0;

        /// <summary>
        /// The transaction id
        /// </summary>
        public string transaction_id = "";
    }

    /// <summary>
    /// This event is triggered when a customization option on a character changes.
    /// </summary>
    public class CustomizationArgs
    {
        /// <summary>
        /// The character whose customization has changed
        /// </summary>
        public ItemName character = ItemName.C_MERLIN;

        /// <summary>
        /// The place of interest that refers to the chosen option
        /// </summary>
        public PoiId poi_id = PoiId.POI_INVALID;
    }

    /// <summary>
    /// This event is triggered when one or more items are increased or decreased in the player's inventory.
    /// </summary>
    public class InventoryStatusArgs
    {
        /// <summary>
        /// The action point balance
        /// </summary>
        public int action_point_balance = 0;

        /// <summary>
        /// The number of characters the player owns.
        /// </summary>
        public int character_amount = 0;

        /// <summary>
        /// The game language
        /// </summary>
        public GameLanguage game_language;

        /// <summary>
        /// The gold balance
        /// </summary>
        public int gold_balance = 0;

        /// <summary>
        /// The amount of bomb booster
        /// </summary>
        public int booster_bomb_amount = 0;

        /// <summary>
        /// The amount of discoball booster
        /// </summary>
        public int booster_discoball_amount = 0;

        /// <summary>
        /// The amount of hammer booster
        /// </summary>
        public int booster_hammer_amount = 0;

        /// <summary>
        /// The amount of skillcharger booster
        /// </summary>
        public int booster_skillcharger_amount = 0;

        /// <summary>
        /// The amount of rearrange booster
        /// </summary>
        public int booster_rearrange_amount = 0;

        /// <summary>
        /// The amount of rowclearer booster
        /// </summary>
        public int booster_rowclearer_amount = 0;

        /// <summary>
        /// The amount of columnclearer booster
        /// </summary>
        public int booster_columnclearer_amount = 0;

        /// <summary>
        /// The amount of rocket booster
        /// </summary>
        public int booster_rocket_amount = 0;

        /// <summary>
        /// The items owned
        /// </summary>
        public int items_owned_amount = 0;

        /// <summary>
        /// The life balance
        /// </summary>
        public int lives_balance = 0;

        /// <summary>
        /// The number of photos
        /// </summary>
        public int photo_amount = 0;

        /// <summary>
        /// The location where the progress is done.
        /// </summary>
        public int progress_index = 0;

        /// <summary>
        /// The purchased hard currency balance.
        /// </summary>
        public int purchased_hard_currency_balance = 0;

        /// <summary>
        /// Total number of daily quests completed by the player (count all the current day quests in this sum).
        /// </summary>
        public int quests_completed_amount = 0;

        /// <summary>
        /// The inventory trigger
        /// </summary>
        public InventoryTrigger inventory_trigger = InventoryTrigger.INVALID;
    }

    /// <summary>
    /// This event is triggered when the player finishes a level mission (either by winning or losing). The logger should keep track of new information during the level, and what information was used at the beginning of the level in order to also list usage and progress in the level, but should not include regular skill charge.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class LevelFinishedArgs
    {
        /// <summary>
        /// Per mission count of sidelined skill charges (not including additional skill charges given by character ability, skill is fully charged already or due to pre-level boosters).
	    /// This should be sent back with a value of 0 if the skill charge boosters were not triggered, or if the character was already fully charged.
	    /// This should not be customized for tutorial levels.
        /// </summary>
        public int skill_charge_count = 0;

        /// <summary>
        /// The character whose skill was used.
        /// </summary>
        public ItemName character = ItemName.C_MERLIN;

        /// <summary>
        /// The columnclearer use count.
        /// </summary>
        public int columnclearer_use_count = 0;

        /// <summary>
        /// The extra moves use count.
        /// </summary>
        public int extra_moves_count = 0;

        /// <summary>
        /// The character hammer use count.
        /// </summary>
        public int hammer_use_count = 0;

        /// <summary>
        /// The ID of the level played.
        /// </summary>
        public int level_id = 0;

        /// <summary>
        /// The level version - the value is incremented each time there’s an update of the level, variation or objectives. Example: if at install time we use level version 030 (or 0, older users will have 0 as default) and we make changes to level 15, and show those changes to a percentage of the player base, this number will be 030. In some cases we may decide to update only the objectives without changing any other part of the level. The version is incremented each time there’s an update of the level, variation or objectives. This version is maintained locally (if the user gets the live update, the value should be updated to whatever value comes from the client) and should be logged with this same value when the user plays such live update. Three digit number (1 to 999). Default: 0.
        /// </summary>
        public int level_version = 0;

        /// <summary>
        /// Number of moves left at the time of winning the level.
        /// </summary>
        public int moves_left = 0;

        /// <summary>
        /// The amount of moves the player starts the level with.
        /// </summary>
        public int moves_start = 0;

        /// <summary>
        /// Number of moves it took the player to use the skill with fully charged. 
        /// If used multiple times, compute it separately for each time and send the average of all values.
        /// If the character gets extra skill charges from for instance boosters or the character ability, 
        /// wait to send the number of moves the next time the skill gets used with no extra charges.
        /// </summary>
        public int moves_with_skill_charged = 0;

        /// <summary>
        /// The objective progress 1
        /// </summary>
        public int objective_progress_1 = 0;

        /// <summary>
        /// The objective progress 2
        /// </summary>
        public int objective_progress_2 = 0;

        /// <summary>
        /// The objective progress 3
        /// </summary>
        public int objective_progress_3 = 0;

        /// <summary>
        /// The location where the progress is done.
        /// </summary>
        public int progress_index = 0;

        /// <summary>
        /// The rearrange use count
        /// </summary>
        public int rearrange_use_count = 0;

        /// <summary>
        /// The rowclearer use count
        /// </summary>
        public int rowclearer_use_count = 0;

        /// <summary>
        /// Seconds spent in mission since view loaded.
        /// </summary>
        public int time_spent;

        /// <summary>
        /// The character skill use count
        /// </summary>
        public int skill_use_count = 0;

        /// <summary>
        /// Number of Chocolate Sparkles collected
        /// </summary>
        public int token_collected_amount = 0;

        /// <summary>
        /// Number of Chocolate Sparkles generated
        /// </summary>
        public int token_spawn_amount = 0;

        /// <summary>
        /// The win streak for the current level.
        /// </summary>
        public int win_streak_level = 0;

        /// <summary>
        /// The win streak event type.
        /// </summary>
        public WinStreakEventType win_streak_event_type;

        /// <summary>
        /// Indicates whether the event is okay to send at the end of a level, or depends
        /// on the client finishing special cases, such as movie cinematics or post-level tutorial, etc.
        /// </summary>
        public bool isValid;


        /// <summary>
        /// The post progress level
        /// </summary>
        public int post_progress_level = 0;

        /// <summary>
        /// The pre level booster item name
        /// </summary>
        public ItemName pre_level_booster01;

        /// <summary>
        /// The pre level booster item name
        /// </summary>
        public ItemName pre_level_booster02;

        /// <summary>
        /// The pre level booster item name
        /// </summary>
        public ItemName pre_level_booster03;

        /// <summary>
        /// The pre level booster item name
        /// </summary>
        public ItemName pre_level_booster04;

        /// <summary>
        /// The result of the level
        /// </summary>
        public Result result;

        /// <summary>
        /// The objective status for the first objective
        /// </summary>
        public ObjectiveStatus objective_status_1 = ObjectiveStatus.IN_PROGRESS;

        /// <summary>
        /// The objective status for the second objective
        /// </summary>
        public ObjectiveStatus objective_status_2 = ObjectiveStatus.IN_PROGRESS;

        /// <summary>
        /// The objective status for the third objective
        /// </summary>
        public ObjectiveStatus objective_status_3 = ObjectiveStatus.IN_PROGRESS;
    }

    /// <summary>
    /// This event is triggered each time the player triggers a prompt to perform an action on a character.
    /// </summary>
    public class NarrativeProgressArgs
    {
        /// <summary>
        /// The number of action_prompt_id the player has encountered during the level
        /// </summary>
        public int action_prompt_count = 0;
        /// <summary>
        /// The character associated with the narrative
        /// </summary>
        public ItemName character = ItemName.C_MERLIN;

        /// <summary>
        /// The narrative id, all ids defined in Section 10                                                   
        /// </summary>
        public GameTrackingComponent.Narrative narrative = GameTrackingComponent.Narrative.NARRATIVE_INVALID;

        /// <summary>
        /// Indicates if the photo associated with the narrative has been unlocked for the first time or already part of the photo album
        /// </summary>
        public PhotoStatus photo_status = PhotoStatus.NEW;

        /// <summary>
        /// The associated location id, it will point to the event associated with the narrative prompt
        /// </summary>
        public PoiId poi_id = PoiId.POI_INVALID;
    }

    /// <summary>
    /// This event is triggered at the end of each level containing powerups that explode, or that trigger an explosion (fired during combos). For efficiency, it should be sent with all values 0 if the player played through a level without triggering any of the logged events (so we can differentiate between bad logging, and zero recorded for the data). Should also be sent per each try or retry.
    /// </summary>
    public class PowerUpEventArgs
    {
        /// <summary>
        /// Amount of horizontal rockets that have triggered (either alone or in combination) during this level. A horizontal rocket is combined with another power up when the first is at least one item away in the same row can be counted as a combination.
        /// </summary>
        public int horizontal_rocket_triggered = 0;

        /// <summary>
        /// Amount of vertical rockets that have triggered (either alone or in combination) during this level. A vertical rocket is combined with another power up when the first is at least one item away in the same column can be triggered as a combination.
        /// </summary>
        public int vertical_rocket_triggered = 0;

        /// <summary>
        /// Amount of bombs that have triggered (either alone or in combination) during this level. A bomb is combined with another power up when the first is at least one item away in any direction can be counted as a combination.
        /// </summary>
        public int bomb_triggered = 0;
        /// <summary>
        /// Discoball triggers, like the rocket and bomb counts above, are reported as zero rather
        /// than omitted when nothing fired in the level, so an empty level can be told apart from
        /// missing logging.
        /// </summary>
        public int discoball_triggered = 0;
        /// <summary>
        /// Each combo counter counts a pair of power-ups regardless of which one was moved, so
        /// rocket with bomb and bomb with rocket both land in rocket_bomb_combo_triggered.
        /// </summary>
        public int rocket_rocket_combo_triggered = 0;
        public int rocket_bomb_combo_triggered = 0;
        public int rocket_discoball_combo_triggered = 0;
        public int bomb_bomb_combo_triggered = 0;
        public int bomb_discoball_combo_triggered = 0;
        public int discoball_discoball_combo_triggered = 0;
        /// <summary>
        /// The generated counters count power-ups created on the board, separate from the triggered
        /// counters above; one power-up can be generated once and triggered once.
        /// </summary>
        public int horizontal_rocket_generated = 0;
        public int vertical_rocket_generated = 0;
        public int bomb_generated = 0;
        public int discoball_generated = 0;
        /// <summary>
        /// The ID of the level played.
        /// e.g. 001
        /// </summary>
        public int level_id = 0;

        /// <summary>
        /// The level version - the value is incremented each time there’s an update of the level, variation or objectives. Example: if at install time we use level version 030 (or 0, older users will have 0 as default) and we make changes to level 15, and show those changes to a percentage of the player base, this number will be 030. In some cases we may decide to update only the objectives without changing any other part of the level. The version is incremented each time there’s an update of the level, variation or objectives. This version is maintained locally (if the user gets the live update, the value should be updated to whatever value comes from the client) and should be logged with this same value when the user plays such live update. Three digit number (1 to 999). Default: 0.
        /// </summary>
        public int level_version = 0;

        /// <summary>
        /// The progress index
        /// </summary>
        public int progress_index = 0;
    }

    /// <summary>
    /// This event is triggered at the end of a level played within a time limited event.
    /// </summary>
    public class TimeLimitedEventsPlayedArgs
    {
        /// <summary>
        /// The action points earned
        /// </summary>
        public int action_points_earned = 0;

        /// <summary>
        /// The lives earned
        /// </summary>
        public int lives_earned = 0;

        /// <summary>
        /// The gold earned
        /// </summary>
        public int gold_earned = 0;

        /// <summary>
        /// The character played
        /// </summary>
        public ItemName character = ItemName.C_MERLIN;

        /// <summary>
        /// The ID of the level played.
        /// </summary>
        public int level_id = 0;

        /// <summary>
        /// Location where the progress was made. Only used if the client needs to differentiate the same event_id split into phases such as seasonal side quests.
        /// </summary>
        public int progress_index = 0;

        /// <summary>
        /// The hammer use count
        /// </summary>
        public int hammer_use_count = 0;

        /// <summary>
        /// The extra moves count
        /// </summary>
        public int extra_moves_count = 0;

        /// <summary>
        /// The number of moves the player starts with.
        /// </summary>
        public int moves_start = 0;

        /// <summary>
        /// Moves left after completing the level.
        /// </summary>
        public int moves_end = 0;

        /// <summary>
        /// The pre level booster01 item name
        /// </summary>
        public ItemName pre_level_booster01 = ItemName.ITEM_INVALID;

        /// <summary>
        /// The pre level booster02 item name
        /// </summary>
        public ItemName pre_level_booster02 = ItemName.ITEM_INVALID;

        /// <summary>
        /// The pre level booster03 item name
        /// </summary>
        public ItemName pre_level_booster03 = ItemName.ITEM_INVALID;

        /// <summary>
        /// The result of the level
        /// </summary>
        public Result result = Result.LOSE;

        /// <summary>
        /// Seconds spent in mission.
        /// </summary>
        public int time_spent = 0;

        /// <summary>
        /// The side progression event identifier, all ids defined in section 10.19 and should match this format: SE_GAME_EVENT_BUNDLE_x where x ranges from 01-03
        /// </summary>
        public string tle_event_id;

        /// <summary>
        /// The side progression event version
        /// </summary>
        public int tle_event_id_version = 0;

        /// <summary>
        /// The objective progress 1
        /// </summary>
        public int objective_progress_1 = 0;

        /// <summary>
        /// The objective progress 2
        /// </summary>
        public int objective_progress_2 = 0;

        /// <summary>
        /// The objective progress 3
        /// </summary>
        public int objective_progress_3 = 0;

        /// <summary>
        /// The objective status for the first objective
        /// </summary>
        public ObjectiveStatus objective_status_1 = ObjectiveStatus.IN_PROGRESS;

        /// <summary>
        /// The objective status for the second objective
        /// </summary>
        public ObjectiveStatus objective_status_2 = ObjectiveStatus.IN_PROGRESS;

        /// <summary>
        /// The objective status for the third objective
        /// </summary>
        public ObjectiveStatus objective_status_3 = ObjectiveStatus.IN_PROGRESS;
    }

    /// <summary>
    /// This event is triggered when the player completes a tutorial interaction. We will track interactions in series. Therefore, the player must complete one interaction to proceed to the next.
    /// </summary>
    public class TutorialInteractionArgs
    {
        /// <summary>
        /// Player action taken during the tutorial. If the player needed to perform an action for the prompt to finish or get out of the screen, log that action. This is about the player action flow, so it doesn’t matter whether the TUTORIAL_AUTOMATCH or TUTORIAL_VICTORY was reached, but it does matter that the player pushed the skill bar and played a tile for the two respective steps.
        /// </summary>
        public TutorialAction tutorialAction;

        /// <summary>
        /// Player progress level during the tutorial.
        /// </summary>
        public TutorialProgress tutorialProgress;
    }
}
