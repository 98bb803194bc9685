/*
 * Base for an event's reward logic. OnInit attaches the SocialEvent; ReadTemplate and
 * ReadTournament fill members from event JSON; OnStart and OnStop bracket the period in which
 * subclasses keep game listeners. CopyProgress carries MilestoneType across and then whatever a
 * subclass copies in CopyProgressFrom.
 */
using Game.SocialEvents.TemplateReaders;
using Newtonsoft.Json.Linq;
using Game.SocialEvents.Types;
using Newtonsoft.Json;

namespace Game.SocialEvents.Rewarding
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class EventRewarding
    {
        private const string defaultMilestoneType = "Classic";

        #region Serialized members
        [JsonProperty("MilestoneType")]
        public string MilestoneType { get; private set; }
        #endregion Serialized members

        #region ICompletable
        public virtual bool IsCompleted => false;
        #endregion ICompletable

        public SocialEvent SocialEvent
        {
            get;
            private set;
        }

        public abstract bool HasUncheckedRewards();

        /// <summary>
        /// Falls back to defValue only when SocialEvent is null, such as before OnInit.
        /// </summary>
        internal int GetScoreSafe(int defValue = 0)
        {
            return SocialEvent?.GetScoring().Score ?? defValue;
        }

        internal void OnStart()
        {
            AddGameListeners();
        }

        internal void OnStop()
        {
            RemoveGameListeners();
        }

        internal void OnInit(SocialEvent socialEvent, JToken eventJson)
        {
            SocialEvent = socialEvent;
        }

        /// <summary>
        /// Attributed members are populated first; the milestone type is then set only when the
        /// template has a "milestones" object.
        /// </summary>
        internal virtual void ReadTemplate(JToken template)
        {
            TemplateReader.Populate(template, this);

            if (template["milestones"] is JObject milestones)
            {
                ReadMilestones(milestones);
            }
        }

        private void ReadMilestones(JObject milestones)
        {
            // A milestones object without "_type" yields "Classic".
            if (milestones["_type"] is JToken typeToken)
            {
                MilestoneType = typeToken.Value<string>();
            }
            else
            {
                MilestoneType = defaultMilestoneType;
            }
        }

        internal virtual void ReadTournament(JToken tournament)
        {
        }

        /// <summary>
        /// MilestoneType is copied for every subclass before the subclass hook runs.
        /// </summary>
        internal void CopyProgress(EventRewarding other)
        {
            MilestoneType = other.MilestoneType;

            CopyProgressFrom(other);
        }

        protected virtual void AddGameListeners()
        {
        }

        protected virtual void RemoveGameListeners()
        {
        }

        protected virtual void CopyProgressFrom(EventRewarding other)
        {
        }
    }
}
