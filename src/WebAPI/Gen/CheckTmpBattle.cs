/*
 * Builds a session request to /quest/check_tmp_battle.php with no form fields and reads back a
 * bool exist and an int type.
 */
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class CheckTmpBattle :GenAPI<CheckTmpBattle.CheckTmpBattleResponse>
    {

        /// <summary>
        /// No form fields are added; only the session flag and the path are set.
        /// </summary>
        public CheckTmpBattle()
        {
            useSession = true;
            this.url = "/quest/check_tmp_battle.php";
            
        }

        public class CheckTmpBattleResponse:SessionResponse
        {

            public CheckTmpBattleResponse():base(){
            }


            public bool exist { get; set; }
            public int type { get; set; }
        }
    }
}
