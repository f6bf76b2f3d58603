/*
 * Supplies the formula functions that reach outside the calculator: a data source lookup, the next
 * auto number, a GPS reading and a check of the user's groups. Each function awaits all of its
 * arguments, works out one result and wraps it in an ICalculationValue. AutoNumber, GPS and
 * IsInGroup cast the context to MobileCalculatorContext and read its GetNextAutoNumber delegate,
 * its location members and CurrentUserGroupIds. Those members must be set on the context before a
 * formula calls these functions. MobileFunctionDialect maps these functions to formula names.
 */
using System;
using Client.Core.Helpers;
using DrabeRia.Calculator;


namespace Client.Core.BusinessLayer.Calculation
{
    public class DatabaseFunctions
    {          

        /// <summary>
        /// Looks up a value from DataSourceManager, which comes from Services, using the first
        /// three arguments as strings, and wraps the returned value.
        /// </summary>
        public static async System.Threading.Tasks.Task<ICalculationValue> Database(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var arguments = await functionArguments.GetAllArguments();

            // The first three arguments must each be non-null and must not render as an empty
            // string, or the result is "". For example, two arguments, or a null third argument,
            // both give "". Any arguments after the third are ignored.
            if (arguments.Length > 2 && !string.IsNullOrEmpty(arguments[0]?.ToString()) && !string.IsNullOrEmpty(arguments[1]?.ToString()) && !string.IsNullOrEmpty(arguments[2]?.ToString()))                                                           
                return new CalculationValue(
                    await Services.Get<Client.Core.BusinessLayer.DataSources.DataSourceManager>().GetDataSourceValue(arguments[0].ToString(), arguments[1].ToString(), arguments[2].ToString()));            

            return new CalculationValue("");
        }                                       

        /// <summary>
        /// The first argument is the key passed to the context's GetNextAutoNumber delegate, and an
        /// optional second argument is the padding. The AutoNumberHelper placeholder for the key is
        /// returned when the call does not succeed, when the service text is not an integer, or
        /// when anything throws.
        /// </summary>
        public static async System.Threading.Tasks.Task<ICalculationValue> AutoNumber(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();

            var mobileCalculatorContext = context as MobileCalculatorContext; 
            string autoNumberToReturn = null;
            if (ops != null && ops.Length > 0 && ops[0]?.Value != null)
            {
                try
                {
                    int? autoNumberPadding = null;
                    // Padding is used only when the second argument parses as an int. A value such
                    // as "abc" leaves it null, so no padding is passed.
                    if (ops.Length > 1 && ops[1]?.Value != null)
                    {
                        if (int.TryParse(ops[1].ToString(), out int padding))                    
                            autoNumberPadding = padding;                        
                    }
                    // GetNextAutoNumber is the delegate assigned by
                    // MobileCalculatorContext.SetNextAutoNumber.
                    var result = await mobileCalculatorContext.GetNextAutoNumber(ops[0].ToString(), autoNumberPadding);

                    if (result.ReturnStatus == Client.Core.ServiceAccessLayer.WebServices.WSResult.Success)
                    {
                        // The number is checked to be an integer and returned as the service
                        // rendered it, so any padding applied by the service is kept: "0007" stays "0007".
                        if (int.TryParse(result.ExtraInformation, out int autoNumber))                    
                            autoNumberToReturn = result.ExtraInformation;                                            
                        else                    
                            autoNumberToReturn = AutoNumberHelper.GetAutoNumberPlaceholder(ops[0].ToString());                                            

                    }
                    else autoNumberToReturn = AutoNumberHelper.GetAutoNumberPlaceholder(ops[0].ToString());
                }         
                catch { autoNumberToReturn = AutoNumberHelper.GetAutoNumberPlaceholder(ops[0].ToString()); }
            }
            // Value stays null when there is no first argument or its value is null.
            return new CalculationValue { Value = autoNumberToReturn };
        }       
        
        
        /// <summary>
        /// Reads the location through the context, which reuses a cached fix. It can also request a
        /// map image, and then builds the field value with LocationManager.GetGPSFieldValue.
        /// </summary>
        public static async System.Threading.Tasks.Task<ICalculationValue> GPS(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();

            var mobileCalculatorContext = context as MobileCalculatorContext;
            var boobsLocation =
                await mobileCalculatorContext.GetCurrentLocation();

            // The field definition comes from the FieldValueViewModel stored in the current
            // field's properties under OriginalTargetCalulableField. It supplies the map options
            // used below.
            var currentField = (context.CurrentField.Properties[MobileCalculatorContext.OriginalTargetCalulableField] as Client.Core.ViewModels.FieldValueViewModel).Field;

            if (boobsLocation?.Latitude != null && boobsLocation?.Longitude != null)
            {
                // A map is requested only when RequireMapImage is true. Missing options fall back
                // to 400x400, no date stamp, Arial, #FF0000, size 18 and a roadmap. The zoom comes
                // from the fix accuracy, and the form id from the FORM_ID environment variable.
                var mapFile =
                    (currentField.RequireMapImage != null && (bool)currentField.RequireMapImage) ?
                        (await mobileCalculatorContext.LocationManager.GPSLoadMapImage(
                            currentField.BackgroundCropDimensions?.W ?? 400,
                            currentField.BackgroundCropDimensions?.H ?? 400,
                            boobsLocation.Latitude.Value,
                            boobsLocation.Longitude.Value,
                            currentField.DateStamp ?? false,
                            currentField.FontName ?? "Arial",
                            currentField.Color ?? "#FF0000",
                            18,
                            context.GetEnvironmentVariable("FORM_ID") as string,
                            ServiceAccessLayer.LocationManager.GPSMapType.roadmap,
                            mobileCalculatorContext.LocationManager.GPSGetDefaultZoom(boobsLocation.Accuracy)
                            ))
                                 : null;

                // When no map was made, the attachment id and map id are passed as null.
                return
                    new CalculationValue(
                        ServiceAccessLayer.LocationManager.GetGPSFieldValue(
                            boobsLocation,
                            currentField.RequireMapImage ?? false,
                            mapFile?.AttachmentId,
                            mapFile?.Id
                            )
                        );
            }
            else
                return new CalculationValue(ServiceAccessLayer.LocationManager.GetGPSFieldValue(null, false, null, null));
        }

        /// <summary>
        /// Each argument may hold a comma-separated list of group GUIDs, trimmed before parsing.
        /// The function returns true at the first GUID found in CurrentUserGroupIds.
        /// </summary>
        public static async System.Threading.Tasks.Task<ICalculationValue> IsInGroup(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var ops = await functionArguments.GetAllArguments();
            var contextAsMobile = context as MobileCalculatorContext;
            if (ops != null && contextAsMobile.CurrentUserGroupIds != null && contextAsMobile.CurrentUserGroupIds.Count > 0)
            {
                for (var i = 0; i < ops.Length; i++)
                {
                    // For example, "id1, id2" is checked as "id1" and "id2". Entries that are not
                    // valid GUIDs are skipped.
                    var groupsInFunc = ops[i].ToString().Split(',');
                    foreach (var g in groupsInFunc)
                        if (Guid.TryParse(g.Trim(), out var groupId) &&
                        contextAsMobile.CurrentUserGroupIds.Contains(groupId)) return new CalculationValue(true);
                }
            }

            // Reached when there are no arguments, when the user has no groups, or when no listed
            // GUID matches.
            return new CalculationValue(false);
        }


    }
}
