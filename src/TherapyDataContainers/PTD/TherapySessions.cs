using System.Collections.Generic;

namespace CalveLin.TherapyDataContainers.PTD
{
    /// <summary>
    /// The therapy sessions read in one interaction with a device.
    /// </summary>
    public class TherapySessions : List<TherapySession>
    {
        /// <summary>
        /// Initializes a new, empty list of sessions.
        /// </summary>
        /// <param name="interactionType">How the sessions were read.</param>
        public TherapySessions(InteractionTypes interactionType)
        {
            InteractionType = interactionType;
        }

        /// <summary>
        /// Gets how the sessions were read.
        /// </summary>
        public InteractionTypes InteractionType { get; private set; }
    }
}
