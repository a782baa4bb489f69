using System.Security.Principal;

namespace Oblelor.Controllers
{
    /// <summary>The signed-in employee of a request (forms authentication).</summary>
    public class EmployeePrincipal : IPrincipal
    {
        public EmployeePrincipal(Employee employee)
        {
            Employee = employee;
            Identity = new GenericIdentity(employee.Username, "Forms");
        }

        public Employee Employee { get; }

        public IIdentity Identity { get; }

        /// <summary>The site gives its employees no roles: access goes by Permission.</summary>
        public bool IsInRole(string role) => false;
    }
}
