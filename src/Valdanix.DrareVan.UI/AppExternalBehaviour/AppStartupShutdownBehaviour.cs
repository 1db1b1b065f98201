/*
 * Looks up a type named "DockStartupShutDown" in a given assembly by reflection and keeps its
 * public OnStartup and OnShutdown methods, so they can later be invoked with the Revit
 * UIControlledApplication. The constructor does the lookup once, and each Try method only reuses
 * the stored MethodInfo. A call is skipped when the application is null or its method was not
 * found. Every exception, including one thrown inside the invoked method, is logged and not
 * rethrown, so Revit startup and shutdown go on.
 */
using Valdanix.DockUtilities;
using Valdanix.DrareVan.Services.Logger;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Valdanix.DrareVan.UI.AppExternalBehaviour
{
    public class AppStartupShutdownBehaviour
    {
        /// <summary>
        /// Stays null if the assembly is null, the type is missing or no public method has this
        /// name, and a null here makes TryCallOnStartup do nothing.
        /// </summary>
        private MethodInfo _onStartupMethod;
        private MethodInfo _onShutdownMethod;

        List<string> panelAndTabNames = new List<string>();

        public AppStartupShutdownBehaviour(Assembly appAssembly)
        {
            try
            {
                if (appAssembly != null)
                {
                    // Find the type that has the OnStartup and OnShutdown methods.
                    Type type = ReflectionUtils.FindType(appAssembly, "DockStartupShutDown");

                    if (type != null)
                    {
                        // Find the OnStartup and OnShutdown methods.
                        _onStartupMethod = type.GetMethod("OnStartup");
                        _onShutdownMethod = type.GetMethod("OnShutdown");
                    }
                }
            }
            catch (Exception ex)
            {
                // Type.GetMethod(string) throws AmbiguousMatchException when the name is
                // overloaded, so an overloaded OnShutdown leaves _onStartupMethod set but
                // _onShutdownMethod null.
                LoggerInternal.WriteLine("ErrId:ecd25519c0d949df96dc9f155220943f\nUnexpected error occurred", ex, 1);
            }
        }

        public void TryCallOnStartup(UIControlledApplication application)
        {
            try
            {


                // Call the OnStartup method with the UIControlledApplication as an argument.
                if (application != null && _onStartupMethod != null)
                {
                    // The null target means the found method must be static and take exactly one
                    // parameter that accepts the application; otherwise Invoke throws and the
                    // general catch logs it.
                    _onStartupMethod.Invoke(null, new object[] { application });
                }
            }
            catch (TargetInvocationException ex)
            {
                // Reflection wraps an exception thrown inside OnStartup itself in
                // TargetInvocationException, so the real error is in the logged exception's
                // InnerException.
                LoggerInternal.WriteLine("ErrId:cce0d36170da4c24a730c3790b2e328f\nUnexpected error occurred", ex, 1);
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:4166ee60bd0541a1845394193e46ba2e\nUnexpected error occurred", ex, 1);
            }
        }


        public void TryCallOnShutdown(UIControlledApplication application)
        {
            try
            {


            // Call the OnShutdown method with the UIControlledApplication as an argument.
            if (application != null && _onShutdownMethod != null)
            {
                _onShutdownMethod.Invoke(null, new object[] { application });
            }
            }
            catch (TargetInvocationException ex)
            {
                LoggerInternal.WriteLine("ErrId:034b5bb3d5674f8996b3d64d26142f76\nUnexpected error occurred", ex, 1);
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:3c3d63eb87f84988afd3bab5935f8128\nUnexpected error occurred", ex, 1);
            }
        }
    }
}
