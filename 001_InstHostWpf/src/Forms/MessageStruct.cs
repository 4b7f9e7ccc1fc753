/*
 * Pairs a message text with an external link string.
 */
namespace InstHostWpf.Forms {
    public struct MessageStruct {
        public string Message {
            get;
            set;
        }
        public string ExternalLink {
            get;
            set;
        }
    }
}
