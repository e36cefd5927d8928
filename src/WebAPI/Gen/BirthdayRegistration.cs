/*
 * Builds a session request to /player/birthday_registration.php that sends one int birthday field
 * and expects a SessionResponse with no fields of its own.
 */
using WebAPI.Gen;

namespace WebAPI.Gen
{

    public class BirthdayRegistration :GenAPI<BirthdayRegistration.BirthdayRegistrationResponse>
    {

        public BirthdayRegistration( int birthday)
        {
            useSession = true;
            this.url = "/player/birthday_registration.php";
                this.AddFormField("birthday", birthday);

        }

        public class BirthdayRegistrationResponse:SessionResponse
        {

            public BirthdayRegistrationResponse():base(){
            }

        }
    }
}
