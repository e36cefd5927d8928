/*
 * Builds a session request to /pvp/check_tmp_pvp_battle.php with no form fields. Its reply adds
 * nothing beyond SessionResponse, unlike CheckTmpBattle's exist and type.
 */
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class CheckTmpPvpBattle :GenAPI<CheckTmpPvpBattle.CheckTmpPvpBattleResponse>
    {

        public CheckTmpPvpBattle()
        {
            useSession = true;
            this.url = "/pvp/check_tmp_pvp_battle.php";
            
        }

        public class CheckTmpPvpBattleResponse:SessionResponse
        {

            public CheckTmpPvpBattleResponse():base(){
            }

        }
    }
}
