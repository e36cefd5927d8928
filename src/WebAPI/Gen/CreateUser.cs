/*
 * Builds a request to /player/create_user.php from a platform id, a platform type and a nonce
 * string, and reads back a player_id.
 */
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class CreateUser :GenAPI<CreateUser.CreateUserResponse>
    {

        public CreateUser( string platform_id, int platform_type, string nonce_data)
        {
            // useSession is false, yet the reply type derives from SessionResponse rather than
            // from CommonResponse as CheckGameVersion's does.
            useSession = false;
            this.url = "/player/create_user.php";
                this.AddFormField("platform_id", platform_id);
                this.AddFormField("platform_type", platform_type);
                this.AddFormField("nonce_data", nonce_data);

        }

        public class CreateUserResponse:SessionResponse
        {

            public CreateUserResponse():base(){
            }


            /// <summary>
            /// player_id is a string here, while the other replies in this set type player_id as
            /// int.
            /// </summary>
            public string player_id { get; set; }
        }
    }
}
