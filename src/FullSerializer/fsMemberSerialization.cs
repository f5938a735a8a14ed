
/*
 * Modes that select which members FullSerializer includes: opt-in, opt-out or default.
 */
namespace FullSerializer {
    public enum fsMemberSerialization {
        OptIn,

        OptOut,

        Default
    }
}
