/*
 * Login response record: a LoginResult with its message, and the EmployeeDef, ClientDef and
 * DeviceDef that accompany it, as plain virtual properties with no logic.
 */
namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class LoginDef
    {
        public virtual LoginResult Result
        {
            get;
            set;
        }

        public virtual string ResultMessage
        {
            get;
            set;
        }

        public virtual EmployeeDef Employee
        {
            get;
            set;
        }

        public virtual ClientDef Client
        {
            get;
            set;
        }

        public virtual DeviceDef Device
        {
            get;
            set;
        }
    }
}
