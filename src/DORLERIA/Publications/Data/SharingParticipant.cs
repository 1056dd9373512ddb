namespace DORLERIA.Publications.Data
{
    /// <summary>
    /// A user taking part in a publication, in a role.
    /// </summary>
    public class SharingParticipant
    {
        public string UserName { get; set; }

        public SharingRole Role { get; set; }

        public SharingParticipant()
        {
        }

        public SharingParticipant(string username, SharingRole role)
        {
            UserName = username;
            Role = role;
        }
    }
}
