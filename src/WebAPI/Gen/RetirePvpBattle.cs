using WebAPI.Gen;

namespace WebAPI.Gen
{

    /// <summary>
    /// Gives up the unfinished PvP battle: it ends as a defeat and its saved state is deleted.
    /// </summary>
    public class RetirePvpBattle :GenAPI<RetirePvpBattle.RetirePvpBattleResponse>
    {

        public RetirePvpBattle()
        {
            useSession = true;
            this.url = "/pvp/retire_pvp_battle.php";

        }

        public class RetirePvpBattleResponse:SessionResponse
        {

            public RetirePvpBattleResponse():base(){
            }

        }
    }
}
