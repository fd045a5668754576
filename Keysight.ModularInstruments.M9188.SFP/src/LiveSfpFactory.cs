/*
 * Creates each live SFP inside its own new AppDomain and hands back a proxy that is unwrapped from
 * that domain. The domain has unrestricted permissions and is based in the folder that holds the
 * assembly defining LiveSfp. Domains are stored by instance id, so Unload can tear down the one
 * made for that id. A short-lived AssemblyResolve handler lets the current domain match requested
 * names against assemblies it has already loaded while the proxy is unwrapped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using Keysight.ModularInstruments.Common.Sfp;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// A <see cref="ILiveSfpFactory"/> that loads live SFPs in a separate <see cref="AppDomain"/>.
    /// </summary>
    public class LiveSfpFactory : ILiveSfpFactory
    {
        /// <summary>
        /// Maps an instance id to its domain; Create replaces any entry already stored for the same
        /// id.
        /// </summary>
        private readonly Dictionary<int, AppDomain> mAppDomains = new Dictionary<int, AppDomain>();

        /// <inheritdoc/>
        public ILiveSfp Create(int instanceId)
        {
            string appDomainName = string.Format("AgM9393Domain#{0}", instanceId);
            Type sfp = typeof(LiveSfp);

            // CodeBase is a URI, so LocalPath turns it into a file path before its parent folder
            // becomes the new domain's ApplicationBase.
            Uri plugInCodeBase = new Uri(sfp.Assembly.CodeBase);
            AppDomainSetup appDomainSetup = new AppDomainSetup
                                            {
                                                ApplicationBase =
                                                    Directory.GetParent(plugInCodeBase.LocalPath).FullName
                                            };
            
            PermissionSet permissions = new PermissionSet(PermissionState.Unrestricted);

            // The handler is attached only around CreateInstanceAndUnwrap and is detached right
            // after it.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
            AppDomain loadDomain = AppDomain.CreateDomain(appDomainName, AppDomain.CurrentDomain.Evidence, appDomainSetup, permissions, null);
            ILiveSfp retVal = (ILiveSfp) loadDomain.CreateInstanceAndUnwrap(sfp.Assembly.FullName, sfp.FullName);
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;  

            mAppDomains[instanceId] = loadDomain;
            return retVal;
        }

        /// <inheritdoc/>
        public void Unload(int instanceId)
        {
            if (mAppDomains.ContainsKey(instanceId))
            {
                try
                {
                    // Failures from AppDomain.Unload are ignored, and the entry is removed either
                    // way.
                    AppDomain.Unload(mAppDomains[instanceId]);
                }
                catch
                {
                    // Swallow any failure to unload.
                }
                mAppDomains.Remove(instanceId);
            }
        }

        private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            // Matches on the exact full name, including version, culture and key token; it returns
            // null when nothing matches, so the load fails as it normally would.
            return loadedAssemblies.FirstOrDefault(assembly => args.Name == assembly.FullName);
        }   
    }
}
