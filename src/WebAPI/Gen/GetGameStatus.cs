using WebAPI.Gen;

namespace WebAPI.Gen
{

    /// <summary>
    /// Asks whether the game is open, from the maintenance screen.
    /// </summary>
    public class GetGameStatus :GenAPI<GetGameStatus.GetGameStatusResponse>
    {

        public GetGameStatus()
        {
            // Sent without a session, since none can be made during maintenance.
            useSession = false;
            this.url = "/game/get_game_status.php";

        }

        /// <summary>
        /// The answer is CommonResponse.game_status, 0 while the game is open.
        /// </summary>
        public class GetGameStatusResponse:CommonResponse
        {

            public GetGameStatusResponse():base(){
            }

        }
    }
}
