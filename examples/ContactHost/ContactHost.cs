// The example host. It stands in for the contact replication server, the host's part and no more:
// it finds the plug-in class by its [ProgId] among the assemblies beside this exe, creates it, and
// makes one call on it per input line, through reflection on the plug-in's own interfaces (no COM).
//   Method arg ...    quotes group, "" is empty, @path is that file's text; Name=Value arguments are
//                     set on a new plug-in object for a parameter of a plug-in interface type
//   contacts          GetContactFirst, then GetContactNext until it stops answering eOK
//   keys k1,k2,...    the keys read through GetFieldValue for every contact printed
//   # ...             a comment
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Text;

namespace ContactHost;

/// <summary>The host's progress callback; a subclass emitted at run time implements the plug-in's own CyviTor.IProgressCallback.</summary>
public class ProgressPrinter
{
    /// <summary>
    /// The emitted callback type subclasses ProgressPrinter and calls this method non-virtually,
    /// with this and three loaded arguments. The signature must therefore stay void (int, int,
    /// string).
    /// </summary>
    public void Print(int iStep, int iMax, string sMsg) => Console.WriteLine($"  progress {iStep}/{iMax}: {sMsg}");
}

public static class Program
{
    /// <summary>
    /// Assembly of the class named by the ProgId, set once in Main before any input line runs.
    /// IsPluginInterface, NewPluginObject and Callback all search this assembly, so they must not
    /// run before it is set.
    /// </summary>
    static Assembly _plugin;
    /// <summary>
    /// Starts empty, and each keys line replaces it wholesale, so a keys line with nothing after it
    /// clears the list.
    /// </summary>
    static string[] _keys = new string[0];

    /// <summary>
    /// Returns 1 only for a wrong argument count or an unknown ProgId. Once the object exists, a
    /// failing input line is printed and the run still ends with 0 at end of input.
    /// </summary>
    public static int Main(string[] args)
    {
        Type type = args.Length == 1 ? FindProgId(args[0]) : null;
        if (type == null)
        {
            Console.Error.WriteLine("usage: mono ContactHost.exe <ProgId> < calls.txt  (a class with that [ProgId] in a *.dll beside it)");
            return 1;
        }
        _plugin = type.Assembly;
        object obj = Activator.CreateInstance(type);
        Console.WriteLine($"created {type.FullName} ({_plugin.GetName().Name})");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try { Run(obj, line); }
            catch (Exception e)
            {
                while (e.InnerException != null) e = e.InnerException;
                // Reflection wraps the plug-in's exception in TargetInvocationException. The loop
                // above walks to the innermost exception so that the plug-in's own type and
                // message are reported.
                Console.WriteLine($"  ! {e.GetType().Name}: {e.Message}");
            }
        }
        return 0;
    }

    static Type[] Types(Assembly a)
    {
        // When some types fail to load, the exception still carries the ones that loaded, with
        // nulls in place of the rest. Dropping the nulls keeps later searches from failing on
        // them.
        try { return a.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
    }

    static Type FindProgId(string progId)
    {
        // Files are tried in ordinal name order. If two assemblies declare the same ProgId, the
        // one whose file name sorts first wins on every platform.
        foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").OrderBy(f => f, StringComparer.Ordinal))
        {
            Assembly a;
            try { a = Assembly.LoadFrom(dll); }
            catch (Exception) { continue; }     // not an assembly that loads here
            // Reads attribute data without constructing the attribute, and the ProgId comparison
            // is case-sensitive. Within one assembly, the first matching class in GetTypes order
            // is used.
            Type t = Types(a).FirstOrDefault(c => c.IsClass && c.GetCustomAttributesData().Any(d => d.AttributeType == typeof(ProgIdAttribute)
                && progId.Equals(d.ConstructorArguments[0].Value)));
            if (t != null) return t;
        }
        return null;
    }

    static void Run(object obj, string line)
    {
        List<string> tok = Tokens(line);
        string name = tok[0];
        tok.RemoveAt(0);
        if (name == "keys")
        {
            // Reads the raw line after the word, not the tokens, so quotes and @path are not
            // processed here. For example, keys a, b,,c gives a, b and c, with empty entries
            // dropped.
            _keys = line.Substring(4).Split(',').Select(k => k.Trim()).Where(k => k.Length > 0).ToArray();
            return;
        }
        if (name == "contacts")
        {
            int n = 0;
            object[] a = { null };
            // The single slot receives the contact through the method's out or ref parameter;
            // Invoke writes the value back into the array.
            object rc = Invoke(obj, "GetContactFirst", a);
            // Compared as text because the enum type belongs to the plug-in. Any other value ends
            // the listing with the count line. An exception from GetContactNext ends it without
            // the count line.
            while (rc.ToString() == "eOK")
            {
                Print($"contact {++n}:", a[0], "  ");
                // Cleared before each GetContactNext, so a previous contact is never passed back
                // in, for example through a ref parameter.
                a[0] = null;
                rc = Invoke(obj, "GetContactNext", a);
            }
            Console.WriteLine($"  {n} contact(s), then {rc}");
            return;
        }
        // Overloads are tried in reflection order, and the first one whose parameters fit the
        // tokens is invoked. No later overload is tried, even if it would fit as well.
        foreach (MethodInfo m in Methods(obj.GetType()).Where(m => m.Name == name))
        {
            object[] a = Bind(m, tok);
            if (a == null) continue;
            object ret = m.Invoke(obj, a);
            if (m.ReturnType != typeof(void)) Print("=", ret, "  ");
            ParameterInfo[] ps = m.GetParameters();
            for (int i = 0; i < ps.Length; i++)
                if (ps[i].ParameterType.IsByRef) Print(ps[i].Name + " =", a[i], "  ");
            return;
        }
        throw new MissingMethodException($"no method {name} that takes these {tok.Count} argument(s)");
    }

    // The plug-in class's public methods and the methods that implement its interfaces.
    static IEnumerable<MethodInfo> Methods(Type t) =>
        t.GetMethods(BindingFlags.Public | BindingFlags.Instance)
         .Concat(t.GetInterfaces().SelectMany(i => t.GetInterfaceMap(i).TargetMethods)).Distinct();

    /// <summary>
    /// Matches by name and parameter count only, without checking types, so GetContactFirst and
    /// GetContactNext need exactly one parameter. If no method matches, First throws and Main
    /// prints the error.
    /// </summary>
    static object Invoke(object obj, string name, object[] a) =>
        Methods(obj.GetType()).First(m => m.Name == name && m.GetParameters().Length == a.Length).Invoke(obj, a);

    /// <summary>
    /// A token counts as Name=Value only when one or more letters or digits, and nothing else, come
    /// before the first '='. For example, Port=8182 counts, but =x and a.b=c do not.
    /// </summary>
    static bool IsNamed(string s) => s.IndexOf('=') > 0 && s.Substring(0, s.IndexOf('=')).All(char.IsLetterOrDigit);

    /// <summary>
    /// Only interfaces declared in the plug-in's own assembly count. A parameter typed by a
    /// framework interface is never filled with a new plug-in object.
    /// </summary>
    static bool IsPluginInterface(Type t) => t.IsInterface && t.Assembly == _plugin;

    // Arguments for m from the tokens, or null when they do not fit its parameters.
    static object[] Bind(MethodInfo m, List<string> tok)
    {
        ParameterInfo[] ps = m.GetParameters();
        // Named tokens are set aside only when a non-out parameter has a plug-in interface type.
        // Otherwise a token such as a=b binds as an ordinary positional string.
        bool hasOptions = ps.Any(p => !p.IsOut && IsPluginInterface(p.ParameterType));
        List<string> plain = hasOptions ? tok.Where(s => !IsNamed(s)).ToList() : tok;
        object[] a = new object[ps.Length];
        int k = 0;
        for (int i = 0; i < ps.Length; i++)
        {
            // An out parameter takes no token and stays null until the call fills it.
            if (ps[i].IsOut) continue;
            Type pt = ps[i].ParameterType.IsByRef ? ps[i].ParameterType.GetElementType() : ps[i].ParameterType;
            // An object parameter of RegisterProgressCallback gets the host's callback and
            // consumes no token. An object parameter of any other method takes a token as a
            // string.
            if (m.Name == "RegisterProgressCallback" && pt == typeof(object)) a[i] = Callback();
            else if (IsPluginInterface(pt)) a[i] = NewPluginObject(pt, tok.Where(IsNamed));
            else if (k >= plain.Count || !Convert(plain[k++], pt, out a[i])) return null;
        }
        // Every plain token must be used up. For a (string, int) method, the tokens a 5 bind with
        // k = 2. The tokens a x fail in Convert. The tokens a 5 6 leave one over and return null,
        // so the next overload is tried.
        return k == plain.Count ? a : null;
    }

    static bool Convert(string s, Type t, out object v)
    {
        v = null;
        try
        {
            // Strings and object parameters take the token unchanged. Enums parse
            // case-insensitively, by name or by number. Any other type goes through ChangeType
            // with the invariant culture, so 1.5 is read as a double whatever the machine's
            // locale. Any failure returns false rather than throwing.
            if (t == typeof(string) || t == typeof(object)) v = s;
            else if (t.IsEnum) v = Enum.Parse(t, s, true);
            else v = System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception) { return false; }
    }

    // A new instance of the plug-in's class implementing iface, with the Name=Value arguments set on it.
    static object NewPluginObject(Type iface, IEnumerable<string> named)
    {
        // Takes the first concrete class in the plug-in assembly that implements the interface and
        // has a public parameterless constructor. If there is none, a TypeLoadException ends the
        // line.
        Type impl = Types(_plugin).FirstOrDefault(c => c.IsClass && !c.IsAbstract && iface.IsAssignableFrom(c) && c.GetConstructor(Type.EmptyTypes) != null)
            ?? throw new TypeLoadException($"no class in {_plugin.GetName().Name} implements {iface.Name}");
        object o = Activator.CreateInstance(impl);
        foreach (string nv in named)
        {
            int eq = nv.IndexOf('=');
            // Looked up on the interface by exact name, so only the interface's own properties can
            // be set. Every named token on the line is applied to each plug-in interface parameter
            // of the call.
            PropertyInfo p = iface.GetProperty(nv.Substring(0, eq)) ?? throw new ArgumentException($"{iface.Name} has no property {nv.Substring(0, eq)}");
            if (!Convert(nv.Substring(eq + 1), p.PropertyType, out object v)) throw new FormatException($"{nv}: not a {p.PropertyType.Name}");
            p.SetValue(o, v);
        }
        return o;
    }

    // The host's callback, implementing the plug-in assembly's own CyviTor.IProgressCallback.
    static object Callback()
    {
        // The host has no compile-time reference to this interface, so it is found by full name in
        // the plug-in assembly.
        Type cb = Types(_plugin).FirstOrDefault(t => t.IsInterface && t.FullName == "CyviTor.IProgressCallback");
        if (cb == null) return new ProgressPrinter();   // the plug-in declares no callback interface
        // Each call defines a new run-only dynamic assembly. It holds a subclass of
        // ProgressPrinter that also implements the plug-in's interface, so it inherits Print and
        // needs only forwarding methods.
        TypeBuilder tb = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ContactHostCallback"), AssemblyBuilderAccess.Run)
            .DefineDynamicModule("ContactHostCallback")
            .DefineType("ContactHostCallback", TypeAttributes.Public | TypeAttributes.Class, typeof(ProgressPrinter), new[] { cb });
        foreach (MethodInfo im in cb.GetMethods())
        {
            Type[] pts = im.GetParameters().Select(p => p.ParameterType).ToArray();
            // Interface members must be implemented by virtual methods. Final and NewSlot are the
            // flags C# gives an implicit implementation that is not declared virtual.
            MethodBuilder mb = tb.DefineMethod(im.Name, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final
                | MethodAttributes.HideBySig | MethodAttributes.NewSlot, im.ReturnType, pts);
            ILGenerator il = mb.GetILGenerator();
            // Only a method that returns void and takes exactly int, int, string forwards its
            // call. Argument 0 is this, and arguments 1 to 3 are the step, maximum and message,
            // passed straight to the inherited Print.
            if (im.ReturnType == typeof(void) && pts.SequenceEqual(new[] { typeof(int), typeof(int), typeof(string) }))
            {   // this.Print(iStep, iMax, sMsg)
                foreach (OpCode op in new[] { OpCodes.Ldarg_0, OpCodes.Ldarg_1, OpCodes.Ldarg_2, OpCodes.Ldarg_3 }) il.Emit(op);
                il.Emit(OpCodes.Call, typeof(ProgressPrinter).GetMethod(nameof(ProgressPrinter.Print)));
                il.Emit(OpCodes.Ret);
            }
            else
            {   // any other member: throw new NotImplementedException()
                il.Emit(OpCodes.Newobj, typeof(NotImplementedException).GetConstructor(Type.EmptyTypes));
                il.Emit(OpCodes.Throw);
            }
            // Ties each emitted method to its interface member explicitly, so the mapping does not
            // depend on matching names.
            tb.DefineMethodOverride(mb, im);
        }
        return Activator.CreateInstance(tb.CreateType());
    }

    static void Print(string label, object v, string ind)
    {
        // A contact is recognised by the full name of an interface it implements, because its type
        // comes from the plug-in. A null value has no type and prints as null.
        Type contact = v?.GetType().GetInterfaces().FirstOrDefault(i => i.FullName == "CyviTor.IECOMContact");
        if (contact != null)
        {
            Console.WriteLine(ind + label);
            PrintContact(v, contact, ind + "  ");
        }
        else if (v is IEnumerable items && !(v is string))
        {
            // Strings are enumerable but are printed whole. Any other sequence, arrays included,
            // prints each element with its index and then a count, recursing so that nested
            // contacts are listed in full.
            Console.WriteLine(ind + label);
            int n = 0;
            foreach (object x in items) Print($"[{n++}]", x, ind + "  ");
            Console.WriteLine($"{ind}  {n} item(s)");
        }
        else Console.WriteLine($"{ind}{label} {v ?? "null"}");
    }

    static void PrintContact(object c, Type contact, string ind)
    {
        // Lists every string property of the interface that holds a non-empty value. Null and
        // empty values print nothing, and neither do getters that throw.
        foreach (PropertyInfo p in contact.GetProperties().Where(p => p.PropertyType == typeof(string)))
        {
            try { if (p.GetValue(c) is string s && s.Length > 0) Console.WriteLine($"{ind}{p.Name}: {s}"); }
            catch (Exception) { }   // a property this plug-in does not carry
        }
        foreach (string k in _keys)
        {
            // Taken from the interface and invoked on the contact, so an explicit implementation
            // is reached as well. A key that fails prints the plug-in's own message next to the
            // key.
            try { Console.WriteLine($"{ind}[{k}]: {contact.GetMethod("GetFieldValue").Invoke(c, new object[] { k })}"); }
            catch (TargetInvocationException e) { Console.WriteLine($"{ind}[{k}]: ! {e.InnerException.Message}"); }
        }
        try
        {
            // Only a byte array result is reported, and only by its length; any other result and
            // any thrown error stay silent.
            if (contact.GetMethod("GetBinaryFieldValue").Invoke(c, new object[] { "jpegPhoto" }) is byte[] b)
                Console.WriteLine($"{ind}jpegPhoto: {b.Length} bytes");
        }
        catch (TargetInvocationException) { }
    }

    // Splits a line at white space; quotes group, "" is an empty argument, @path is that file's text.
    static List<string> Tokens(string line)
    {
        // Quotes toggle anywhere in a token and are dropped. For example, say "hello world" gives
        // say and hello world, a"b c"d gives ab cd, and "" gives one empty token. An unclosed
        // quote runs to the end of the line.
        List<string> r = new List<string>();
        for (int i = 0; i < line.Length;)
        {
            if (char.IsWhiteSpace(line[i])) { i++; continue; }
            StringBuilder sb = new StringBuilder();
            bool inQuotes = false, quoted = false;
            for (; i < line.Length && (inQuotes || !char.IsWhiteSpace(line[i])); i++)
            {
                if (line[i] == '"') { inQuotes = !inQuotes; quoted = true; }
                else sb.Append(line[i]);
            }
            string t = sb.ToString();
            // Only an unquoted token that starts with @ is replaced by the file's whole text, read
            // relative to the current directory. A quoted "@x" stays literal, and a missing file
            // throws, which ends the line.
            r.Add(!quoted && t.StartsWith("@") ? File.ReadAllText(t.Substring(1)) : t);
        }
        return r;
    }
}
