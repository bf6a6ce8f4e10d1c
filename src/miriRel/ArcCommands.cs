using static IxneMex.Mavlink.MAVLink;

namespace miriRel
{
    public static class ArcCommands
    {
        /// The sequence the next TaldaLix command must carry: one past the last accepted one (the
        /// state message reports that one). A repeated or stale command is thereby refused.
        public static uint nextCommandSequence(uint currentSequence, mavlink_taldalix_command_t command)
        {
            return unchecked(currentSequence + 1);
        }
    }
}
