/*
 * Builds a request to /game/check_game_version.php carrying the client version string and a
 * platform type, and reads back two strings.
 */
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class CheckGameVersion :GenAPI<CheckGameVersion.CheckGameVersionResponse>
    {

        public CheckGameVersion( string client_app_version, int platform_type)
        {
            // useSession is false here, and the reply derives from CommonResponse rather than
            // SessionResponse.
            useSession = false;
            this.url = "/game/check_game_version.php";
                this.AddFormField("client_app_version", client_app_version);
                this.AddFormField("platform_type", platform_type);

        }

        public class CheckGameVersionResponse:CommonResponse
        {

            public CheckGameVersionResponse():base(){
            }


            /// <summary>
            /// This url is a property of the reply. It is distinct from the inherited request url
            /// that the constructor sets.
            /// </summary>
            public string url { get; set; }
            public string path { get; set; }
        }
    }
}
