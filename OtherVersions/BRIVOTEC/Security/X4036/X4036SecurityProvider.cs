/*
 * GIVES EACH PROVIDER INSTANCE A NUMBER FROM OBJECTNUMBERFACTORY AND APPENDS IT IN PARENTHESES TO
 * THE BASE TOSTRING, SO LOGS CAN TELL INSTANCES APART.
 */
namespace BRIVOTEC.Security.X4036 {
    using Common;
    using Abstract;

    [ObjectFactory(0)]
    public class X4036SecurityProvider :
        CubeNetSecurityProvider {

        public int ID { get; }

        public X4036SecurityProvider() {
            ID = ObjectNumberFactory.GetNextID();
        }

        public override string ToString() {
            return base.ToString() + "(" + ID + ")";
        }
    }
}
