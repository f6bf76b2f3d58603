/*
 * Extends CalculatorContext with data from the mobile client: environment variables for the
 * current user, the edited field, date formats and the field type. It also holds the location
 * manager, the user's group ids and the auto number delegate that DatabaseFunctions reads. Callers
 * fill the context through the Load and Set methods before a formula runs. A GPS fix with both
 * coordinates is cached and reused for every later call.
 */
using System;
using System.Threading.Tasks;
using Client.Core.BusinessLayer.DataSources;
using DrabeRia.Calculator;
using DrabeRia.Common.Contracts.Shared.Types;
using System.Collections.Generic;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using Client.Core.ViewModels.Helpers;
using Client.Core.ServiceAccessLayer;

namespace Client.Core.BusinessLayer.Calculation
{
    public class MobileCalculatorContext : CalculatorContext
    {
        /// <summary>
        /// The key in Field.Properties under which the GPS function finds the FieldValueViewModel
        /// of the field being calculated.
        /// </summary>
        public const string OriginalTargetCalulableField = "ORIGINAL_TARGET_CALCULABLE_FIELD";
        public const string DateTimeFormat = "DATE_TIME_FORMAT";
        public const string CurrentUserIdKey = "CURRENTUSER_ID";
        public const string CurrentUserFirstNameKey = "CURRENTUSER_FIRSTNAME";
        public const string CurrentUserLastNameKey = "CURRENTUSER_LASTNAME";
        public const string CurrentUserUsernameKey = "CURRENTUSER_USERNAME";
        public const string CurrentUserPhoneNumberKey = "CURRENTUSER_PHONENUMBER";
        public LocationManager LocationManager { get; set; }
        /// <summary>
        /// Read by IsInGroup. A null or empty list makes IsInGroup return false.
        /// </summary>
        public IList<Guid> CurrentUserGroupIds { get; set; }
        /// <summary>
        /// Cached by GetCurrentLocation.
        /// </summary>
        private Location CurrentLocation { get; set; }
        /// <summary>
        /// Takes the key and an optional padding, and returns a status with the number as text.
        /// AutoNumber calls it.
        /// </summary>
        public Func<string, int?, Task<ReturnValue<ServiceAccessLayer.WebServices.WSResult, string>>> GetNextAutoNumber { get; set; }
        


        public MobileCalculatorContext(IDialect dialect) : base(dialect)
        {
            // The user keys and FIELD_TYPE are added to EnvironmentVariables here.
            // LoadUserIntoContext and LoadCurrentField call AddEnvironmentVariable for these same
            // names.
            EnvironmentVariables.AddRange(new string[]
            {
                CurrentUserIdKey,
                CurrentUserFirstNameKey,
                CurrentUserLastNameKey,
                CurrentUserUsernameKey,
                CurrentUserPhoneNumberKey,                
                "FIELD_TYPE"
            }); 
        }

        public void SetNextAutoNumber(ServiceAccessLayer.WebServices.WebService client)
        {
            // A null client leaves any delegate that is already assigned unchanged.
            if (client != null)
                GetNextAutoNumber = client.GetNextAutoNumber;
                                   
        }
           
          
              
        

        /// <summary>
        /// Asks LocationManager for a fix, passing false, only while the cached location lacks a
        /// latitude or a longitude. Once both are present, every later call returns the cached fix
        /// without refreshing it.
        /// </summary>
        public async Task<Location> GetCurrentLocation()
        {
            if (CurrentLocation?.Latitude == null ||
                CurrentLocation?.Longitude == null)
            {
                CurrentLocation = await LocationManager.GetCurrentLocation(false);
            }

            return CurrentLocation;
        }

        public void SetData(Dictionary<string, FieldValueViewModel> values)
        {
            foreach (var val in values)
            {
                // Each view model is wrapped in a CalculationFieldValue, converted, and stored
                // under its dictionary key.
                SetData(val.Key, new CalculationFieldValue(val.Value).ToCalculationValue());
            }
        }

        public override void LoadCurrentField(DrabeRia.Calculator.Field field)
        {
            base.LoadCurrentField(field);
            
            // When the field has no FIELD_TYPE property, the variable is left as a previous field
            // set it.
            if (field.Properties.ContainsKey("FIELD_TYPE"))
            {
                AddEnvironmentVariable("FIELD_TYPE", field.Properties["FIELD_TYPE"]);                
            }

        }    

        //Date
        public void LoadDateFormatterIntoContext()
        {
            // A null formatter stores null for all three patterns.
            var dateFormatter = DateTimeValueExtension.GetDateFormatter();

            AddEnvironmentVariable("SHORTDATEFORMAT", dateFormatter?.ShortDatePattern);
            AddEnvironmentVariable("SHORTTIMEFORMAT", dateFormatter?.ShortTimePattern);
            AddEnvironmentVariable("LONGDATEFORMAT", dateFormatter?.FullDateTimePattern);                                        

            DateFormatter = dateFormatter;
        }

        //EDITED_FIELD
        //EDITED_FIELDID
        //EDITED_NEWVALUE <- The new value of the edited field
        //EDITED_OLDVALUE <- The old value of the edited field
        public void LoadTargetIntoContext(IMobileCalculable target, CalculationFieldValue newValue, string calcName)
        {                                       
            // EDITED_FIELD is always set. EDITED_NEWVALUE is set only when there is a target.
            // EDITED_FIELDID and EDITED_OLDVALUE are set only when the target is a
            // FieldValueViewModel. The old value is the target's Value at call time, so if the
            // target already holds the new value, EDITED_OLDVALUE shows that new value.
            AddEnvironmentVariable("EDITED_FIELD", calcName);            

            if (target != null)
            {
                AddEnvironmentVariable("EDITED_NEWVALUE", newValue?.Value);
                if (target is FieldValueViewModel asFieldModel)
                {
                    AddEnvironmentVariable("EDITED_FIELDID", (target as FieldValueViewModel).FieldId.ToString());
                    AddEnvironmentVariable("EDITED_OLDVALUE", (target as FieldValueViewModel).Value);
                }
            }
        }

        public void LoadUserIntoContext(EmployeeDef user, IList<Guid> currentUserGroupIds)
        {

            // The user variables are set only for a non-null user.
            if (user != null)
            {
                AddEnvironmentVariable(CurrentUserIdKey, user.Id);
                AddEnvironmentVariable(CurrentUserFirstNameKey, user.FirstName);
                AddEnvironmentVariable(CurrentUserLastNameKey, user.LastName);
                AddEnvironmentVariable(CurrentUserPhoneNumberKey, user.PhoneNumber);
                AddEnvironmentVariable(CurrentUserUsernameKey, user.Username);
                
            }

            // Always replaced, even with null, which makes IsInGroup return false.
            CurrentUserGroupIds = currentUserGroupIds;                            
        }
               
    }
}
