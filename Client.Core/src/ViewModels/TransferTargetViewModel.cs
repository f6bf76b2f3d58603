/*
 * Wraps groups and employees as transfer targets with an id, a display name and the upper-case
 * initial used to group them alphabetically.
 */
using System;
using Client.Core.DataAccessLayer;

namespace Client.Core.ViewModels
{
    public class GroupTransferTargetViewModel : ITransferTargetViewModel
    {
        public GroupTransferTargetViewModel(Group group)
        {
            Id = group.Id;
            Name = group.Name;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string GroupByLetter => Name.Substring(0, 1).ToUpper();
    }

    public class EmployeeTransferTargetViewModel : ITransferTargetViewModel
    {
        public EmployeeTransferTargetViewModel(Employee employee)
        {
            Id = employee.Id;
            // Joins first and last name with one space, so a null or empty part leaves a leading
            // or trailing space.
            Name = $"{employee.FirstName} {employee.LastName}";
            FirstName = employee.FirstName;
            LastName = employee.LastName;
            Username = employee.Username;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// Groups an employee by last name when it has non-blank text, otherwise by Name; for
        /// example, LastName "smith" gives "S".
        /// </summary>
        public string GroupByLetter => (!String.IsNullOrWhiteSpace(LastName) ? LastName : Name).Substring(0, 1).ToUpper();
    }
}
