/*
 * Builds a session request to /gasha/exec_gasha.php with one gasha_id and declares a reply listing
 * the obtained cards and direction data. get_list is a plain List<GetList> rather than a
 * HashResponse, so its entries keep list order, and each carries its own serial_no. direction_list
 * is a single DirectionList object, not a collection.
 */
using System.Collections.Generic;
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class ExecGasha :GenAPI<ExecGasha.ExecGashaResponse>
    {

        public ExecGasha( int gasha_id)
        {
            useSession = true;
            this.url = "/gasha/exec_gasha.php";
                this.AddFormField("gasha_id", gasha_id);

        }

        public class ExecGashaResponse:SessionResponse
        {

            public ExecGashaResponse():base(){
            }


            public List<GetList> get_list { get; set; }
            public DirectionList direction_list { get; set; }

            public class GetList{


                public GetList(){
                }

                /// <summary>
                /// serial_no travels with each entry independently of its position in get_list.
                /// </summary>
                public int serial_no { get; set; }
                public int card_id { get; set; }
                public int card_level { get; set; }
                public int card_special_skill_level { get; set; }
                public int exp { get; set; }
                public int max_level { get; set; }
                /// <summary>
                /// new_flg is an int flag, not a bool.
                /// </summary>
                public int new_flg { get; set; }

            }

            public class DirectionList{


                public DirectionList(){
                }

                /// <summary>
                /// Three int fields; scene3_guren_flg is an int rather than a bool.
                /// </summary>
                public int scene1_weapon_color { get; set; }
                public int scene2_words_id { get; set; }
                public int scene3_guren_flg { get; set; }

            }
        }
    }
}
