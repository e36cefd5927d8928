using WebAPI.Gen;

namespace WebAPI.Gen
{

    /// <summary>
    /// Sets the player's name. The server refuses a name with a forbidden word (90101) and one
    /// that is empty or too long (90102, 90103).
    /// </summary>
    public class RegistUserName :GenAPI<RegistUserName.RegistUserNameResponse>
    {

        public RegistUserName( string player_name)
        {
            useSession = true;
            this.url = "/player/regist_user_name.php";
                this.AddFormField("player_name", player_name);

        }

        public class RegistUserNameResponse:SessionResponse
        {

            public RegistUserNameResponse():base(){
            }


            /// <summary>
            /// The name as the server stored it.
            /// </summary>
            public string player_name { get; set; }
        }
    }
}
