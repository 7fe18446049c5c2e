/*
 * Exposes the current request's profile as a typed DefaultProfile on the application class, which
 * global.asax.cs extends.
 */
#pragma warning disable 1591

namespace ASP {
    
    
    /// <summary>
    ///Application 的 支持类
    ///</summary>
    [global::System.Runtime.CompilerServices.CompilerGlobalScopeAttribute()]
    public partial class global_asax : global::System.Web.HttpApplication {
        
        /// <summary>
        ///Profile 的 支持类
        ///</summary>
        protected global::System.Web.Profile.DefaultProfile Profile {
            get {
                // The cast passes null through, but throws InvalidCastException if the profile is
                // not a DefaultProfile.
                return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
    }
}

#pragma warning restore 1591
