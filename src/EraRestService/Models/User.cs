using System.Collections.Generic;
using EraModels;

namespace EraRestService
{
    /// <summary>
    /// Declared here, not in EraModels, because UserHelper also imports lanbeRia, whose User
    /// would make the name ambiguous.
    /// </summary>
    public class User
    {
        public User()
        {
            CallStatus = new CallStatus();
        }

        public string UserName { get; set; }
        public string Password { get; set; }
        public string Version { get; set; }
        public AuthToken ADFSAuthToken { get; set; }
        public AuthToken AuthToken { get; set; }
        public List<Location> LocationList { get; set; }
        public CallStatus CallStatus { get; set; }
    }
}
