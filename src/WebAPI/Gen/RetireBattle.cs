using WebAPI.Gen;

namespace WebAPI.Gen
{

    /// <summary>
    /// Gives up the unfinished quest battle: it ends as a defeat and its saved state is deleted.
    /// </summary>
    public class RetireBattle :GenAPI<RetireBattle.RetireBattleResponse>
    {

        public RetireBattle()
        {
            useSession = true;
            this.url = "/quest/retire_battle.php";

        }

        public class RetireBattleResponse:SessionResponse
        {

            public RetireBattleResponse():base(){
            }

        }
    }
}
