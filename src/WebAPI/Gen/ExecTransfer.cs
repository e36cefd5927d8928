using WebAPI.Gen;

namespace WebAPI.Gen
{

    /// <summary>
    /// Moves a player's data to this device with the transfer code made on the old one; the
    /// player id and this device's platform id are then the ones to log in with.
    /// </summary>
    public class ExecTransfer :GenAPI<ExecTransfer.ExecTransferResponse>
    {

        public ExecTransfer( string player_id, string transfer_code, string platform_id, int platform_type)
        {
            // Sent without a session: this device has no login for the player yet.
            useSession = false;
            this.url = "/game/exec_transfer.php";
                this.AddFormField("player_id", player_id);
                this.AddFormField("transfer_code", transfer_code);
                this.AddFormField("platform_id", platform_id);
                this.AddFormField("platform_type", platform_type);

        }

        public class ExecTransferResponse:SessionResponse
        {

            public ExecTransferResponse():base(){
            }

        }
    }
}
