/*
 * Holds a message text tagged with a kind from EKind; LimitedQueue, for one, passes EKind.DEBUG
 * with its notes to the application log.
 */
namespace NorroVia.Utils
{
    public class KindStringPair
    {
        private string s;

        public enum EKind { FAULT, WARNING, DEBUG, INFO, MSG, CTRLLER, NONE };
        #region properties

        public EKind Kind { get; set; }
        public string Value { get; set; }

        #endregion
        #region constructor

        public KindStringPair(EKind kind, string s)
        {
            Kind = kind;
            Value = s;
        }

        #endregion
    }
 }
