/*
 * Builds the album's page list: AlbumPageDataHolder gathers enabled characters from
 * CharacterManager and turns them into AlbumPageData pages, each numbered by a running order.
 * UpdateAlbumPageData clears and rebuilds the list in a fixed sequence: one page per campaign
 * location, then event-and-shop pages, then villain pages. Island pages take their title key and
 * photo from their location, while other pages look both up by character type in
 * AlbumPageDataTable. Pages compare equal by Order alone, and the holder's lookups depend on that.
 */
using System.Collections.Generic;
using System.Linq;
using Game.DataTables;
using Ixtarex.Engine;

namespace Game.Album
{
    public class AlbumPageData
    {
        /// <summary>
        /// Non-island groups are cut into pages of at most this many characters; island pages are
        /// never split.
        /// </summary>
        public const int maxCharactersOnPage = 12;

        public IReadOnlyList<CharacterData> CharactersOnPage { get; private set; }
        public CampaignDataTable.LocationData Location { get; private set; }
        public CharacterType CharacterType { get; private set; }
        public int Order { get; private set; }

        public bool IsIslandPage => CharacterType == CharacterType.LevelUnlock;

        /// <summary>
        /// Location is only read on island pages, because pages of other types are created with a
        /// null location.
        /// </summary>
        public string LocalizationId => IsIslandPage
            ? $"POIs.{Location.Id}"
            : albumPageTable.LocIds.Find(id => id.Id == CharacterType).LocId;

        public string PhotoId => IsIslandPage
            ? Location.Id
            : albumPageTable.PhotoIds.Find(id => id.Id == CharacterType).PhotoId;

        public string LocalizedTitle => GameApplication.Instance.World.GetLocalization().FormatString(LocalizationId);

        private AlbumPageDataTable albumPageTable => GameApplication.Instance.World.GetGlobalComponent<AlbumPageDataTable>();

        public AlbumPageData(IEnumerable<CharacterData> charactersOnPage, CampaignDataTable.LocationData location, CharacterType characterType, int order)
        {
            // ToList copies the characters at construction, so the lazy Take passed in is fixed
            // before AddPageWithCharacters removes those characters from its source list.
            CharactersOnPage = charactersOnPage.ToList();
            Location = location;
            CharacterType = characterType;
            Order = order;
        }

        public bool ContainsCharacter(string characterId)
        {
            return CharactersOnPage.FirstOrDefault(cd => cd.Id == characterId) != null;
        }

        /// <summary>
        /// Equality and hash use only Order, so two pages with the same order count as the same
        /// page even if their characters differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is AlbumPageData data &&
                   Order == data.Order;
        }

        public override int GetHashCode()
        {
            return -1970070065 + Order.GetHashCode();
        }
    }

    [ComponentSystem(ComponentSystemCreationMode.UI)]
    public class AlbumPageDataHolder : ComponentSystem
    {
        private int order;

        public List<AlbumPageData> AlbumPages { get; private set; } = new List<AlbumPageData>();

        private Characters.CharacterManager CharacterManager => World.GetGlobalComponent<Characters.CharacterManager>();
        private Components.Campaign Campaign => World.GetGlobalComponent<Components.Campaign>();

        public void UpdateAlbumPageData()
        {
            // Resetting to 0 gives the first page built Order 1, since every add uses ++order.
            order = 0;
            AlbumPages.Clear();

            AddIslandCharacterPages();
            AddEventPages();
            AddPageOfTypes(CharacterType.Villain);
        }

        private void AddPageOfTypes(params CharacterType[] types)
        {
            var characters = new List<CharacterData>();
            foreach (var type in types)
            {
                characters.AddRange(CharacterManager.GetEnabledCharacters(type));
            }

            // Characters of all given types share pages labelled with the first type in the list.
            AddPageWithCharacters(characters, types.First());
        }

        private void AddEventPages()
        {
            var characters = CharacterManager.GetEnabledAndUnlockedEventCharacters().ToList();
            var shopCharacters = CharacterManager.GetEnabledCharacters(CharacterType.Shop);
            characters.AddRange(shopCharacters);

            // Event and shop characters end up on shared pages labelled TLEReward.
            AddPageWithCharacters(characters, CharacterType.TLEReward);
        }

        private void AddPageWithCharacters(List<CharacterData> characters, CharacterType characterType)
        {
            // Takes up to 12 characters per pass and removes them, so 30 characters give pages of
            // 12, 12 and 6 with consecutive orders, and an empty list adds no page.
            while (characters.Any())
            {
                var pageCharacters = characters.Take(AlbumPageData.maxCharactersOnPage);
                AlbumPages.Add(new AlbumPageData(pageCharacters, null, characterType, ++order));
                characters.RemoveAll(cd => pageCharacters.Contains(cd));
            }
        }

        private void AddIslandCharacterPages()
        {
            // Each location gets exactly one page, even when it has no characters or more than 12.
            foreach (var location in Campaign.Locations)
            {
                var characters = CharacterManager.GetEnabledCharactersOnLocation(location);
                AlbumPages.Add(new AlbumPageData(characters, location, CharacterType.LevelUnlock, ++order));
            }
        }

        /// <summary>
        /// Returns a 0-based list index, not Order, and falls back to 0 when no page holds the
        /// character, so an unknown id lands on the first page.
        /// </summary>
        public int GetCollectionPageForCharacter(string characterId)
        {
            for (int i = 0; i < AlbumPages.Count; i++)
            {
                if (AlbumPages[i].ContainsCharacter(characterId))
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns a 1-based position among pages of the same type, found by the Order-based
        /// Equals; with island pages ordered 1–5 and TLEReward pages 6–7, the page with Order 7
        /// gives 2, and a page not in the list gives 0.
        /// </summary>
        public int OrderOfPageWithinType(AlbumPageData pageData)
        {
            var pagesWithType = AlbumPages.Where(ap => ap.CharacterType == pageData.CharacterType).ToList();
            return pagesWithType.IndexOf(pageData) + 1;
        }
    }
}
