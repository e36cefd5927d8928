using WebAPI.Gen;

namespace WebAPI.Gen
{

    /// <summary>
    /// Marks one tutorial step (a TutorialFlag value) done.
    /// </summary>
    public class UpdateTutorialStatus :GenAPI<UpdateTutorialStatus.UpdateTutorialStatusResponse>
    {

        public UpdateTutorialStatus( int tutorial_flag)
        {
            useSession = true;
            this.url = "/tutorial/update_tutorial_status.php";
                this.AddFormField("tutorial_flag", tutorial_flag);

        }

        public class UpdateTutorialStatusResponse:SessionResponse
        {

            public UpdateTutorialStatusResponse():base(){
            }


            /// <summary>
            /// The whole status after the update: one character per flag, flag n at index n-1,
            /// '0' while not done.
            /// </summary>
            public string tutorial_status { get; set; }
        }
    }
}
