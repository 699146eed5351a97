/*
 * A closed set of four run environments, held as singletons behind a private constructor. Identity
 * decides which one a value is, and Name is derived from that identity. Parsing compares a name
 * case-insensitively against those Names. The args overload falls back to Production.
 */
using System;

namespace Brimeto.Callarel.DesktopApps.Core;

public sealed class DesktopEnvironment
{
    public static readonly DesktopEnvironment Development = new DesktopEnvironment();
    public static readonly DesktopEnvironment Production = new DesktopEnvironment();
    public static readonly DesktopEnvironment PreProduction = new DesktopEnvironment();
    public static readonly DesktopEnvironment Staging = new DesktopEnvironment();

    private DesktopEnvironment()
    {

    }

    public string Name
    {
        get
        {
            if (IsProduction)
                return "Production";

            if (IsPreProduction)
                return "PreProduction";

            if (IsStaging)
                return "Staging";

            // Development is the fallback, so it needs no identity check of its own.
            return "Development";
        }
    }

    public bool IsDevelopment
    {
        get
        {
            return ReferenceEquals(this, Development);
        }
    }

    public bool IsStaging
    {
        get
        {
            return ReferenceEquals(this, Staging);
        }
    }

    public bool IsPreProduction
    {
        get
        {
            return ReferenceEquals(this, PreProduction);
        }
    }

    public bool IsProduction
    {
        get
        {
            return ReferenceEquals(this, Production);
        }
    }

    public static DesktopEnvironment Parse(string environmentName)
    {
        if (TryParse(environmentName, out var desktopEnvironment))
        {
            return desktopEnvironment;
        }

        // Null, empty and unknown names all end here, because none compares equal to a defined
        // name.
        throw new InvalidOperationException("Invalid environment.");
    }

    public static DesktopEnvironment Parse(string[] args)
    {
        // Only args[0] is read. A missing, empty or unrecognized argument gives Production, so
        // staging gives Staging and --x gives Production.
        if (args != null && args.Length > 0) // Accept a single command line environment argument
        {
            if (TryParse(args[0], out var desktopEnvironment))
            {
                return desktopEnvironment;
            }
        }

        return Production;
    }

    public static bool TryParse(string environmentName, out DesktopEnvironment desktopEnvironment)
    {
        // Stays null when nothing matches, which makes the result false.
        desktopEnvironment = null!;

        if (IsEnvironment(environmentName, Production))
        {
            desktopEnvironment = Production;
        }
        else if (IsEnvironment(environmentName, PreProduction))
        {
            desktopEnvironment = PreProduction;
        }
        else if (IsEnvironment(environmentName, Staging))
        {
            desktopEnvironment = Staging;
        }
        else if (IsEnvironment(environmentName, Development))
        {
            desktopEnvironment = Development;
        }
        return desktopEnvironment != null;
    }

    private static bool IsEnvironment(string environmentName, DesktopEnvironment desktopEnvironment)
    {
        // The comparison ignores case under the invariant culture, so staging and STAGING both
        // match Staging.
        return String.Compare(environmentName, desktopEnvironment.Name, StringComparison.InvariantCultureIgnoreCase) == 0;
    }
}
