namespace WebAPI.Gen
{
    /// <summary>
    /// Returns the collection entries the player has opened.
    /// </summary>
    public class GetCardCollectionList : GenAPI<GetCardCollectionList.GetCardCollectionListResponse>
    {
        public GetCardCollectionList()
        {
            useSession = true;
            url = "/card/get_card_collection_list.php";
        }

        public class GetCardCollectionListResponse : SessionResponse
        {
            /// <summary>
            /// Keyed by MstCardCollection.mcc_id; an entry that is missing has not been owned yet.
            /// </summary>
            public HashResponse<CollectionList> collection_list { get; set; }

            public class CollectionList
            {
                /// <summary>
                /// MstCardInfo id of the entry's card.
                /// </summary>
                public int card_id { get; set; }
                /// <summary>
                /// Highest special skill level the player has reached with this card.
                /// </summary>
                public int opened_ss_level { get; set; }
            }
        }
    }
}
