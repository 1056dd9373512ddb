/*
 * Abstract class directly above the timeout layer, adding no members.
 */
namespace Communication.Client.POP3.Implementation
{
    public abstract class Pop3Client0Z : Pop3Client05Timeouts
    {

        protected Pop3Client0Z()
        { }


    }
}
