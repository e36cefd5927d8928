/*
 * Builds a session request to /game/create_transfer_code.php with no form fields and reads back a
 * transfer_code string.
 */
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class CreateTransferCode :GenAPI<CreateTransferCode.CreateTransferCodeResponse>
    {

        public CreateTransferCode()
        {
            useSession = true;
            this.url = "/game/create_transfer_code.php";
            
        }

        public class CreateTransferCodeResponse:SessionResponse
        {

            public CreateTransferCodeResponse():base(){
            }


            public string transfer_code { get; set; }
            /// <summary>
            /// time_limit is a string, not a DateTime, so any date handling falls to the code that
            /// reads it.
            /// </summary>
            public string time_limit { get; set; }
        }
    }
}
