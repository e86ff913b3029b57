// Stand-in for FishNet: the code generator. Rewrites a game assembly (Mono.Cecil, in memory) before a peer loads it:
// an RPC method's body moves to RpcLogic___{Name}_{n} and the method sends the call instead;
// [Server] and [Client] methods return at once (with their default) on the wrong side.
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace FishNet.CodeGenerating
{
    public static class Weaver
    {
        const string Behaviour = "FishNet.Object.NetworkBehaviour";

        public static byte[] Rewrite(string assemblyPath) => Rewrite(assemblyPath, out _);

        /// <summary>The rewritten assembly; pdb is its portable PDB, or null when the assembly has none.</summary>
        public static byte[] Rewrite(string assemblyPath, out byte[] pdb)
        {
            using var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(Path.GetDirectoryName(Path.GetFullPath(assemblyPath)));
            bool symbols = File.Exists(Path.ChangeExtension(assemblyPath, ".pdb"));
            using var assembly = AssemblyDefinition.ReadAssembly(assemblyPath, new ReaderParameters { AssemblyResolver = resolver, ReadSymbols = symbols });
            ModuleDefinition module = assembly.MainModule;
            AssemblyNameReference stubs = module.AssemblyReferences.FirstOrDefault(a => a.Name == "Stubs");
            TypeDefinition nb = stubs == null ? null : resolver.Resolve(stubs).MainModule.GetType(Behaviour);
            if (nb != null)
            {
                MethodReference Import(string name) => module.ImportReference(nb.Methods.First(m => m.Name == name));
                MethodReference send = Import("SendRpc___"), serverCheck = Import("ServerCheck___"), clientCheck = Import("ClientCheck___");
                foreach (TypeDefinition type in module.GetTypes().Where(IsNetworkBehaviour).ToList())
                {
                    int n = 0;
                    foreach (MethodDefinition method in type.Methods.Where(m => m.HasBody).ToList())
                    {
                        if (Has(method, "ServerRpcAttribute") || Has(method, "ObserversRpcAttribute") || Has(method, "TargetRpcAttribute"))
                            MakeRpc(type, method, n++, send);
                        if (Has(method, "ServerAttribute")) InsertCheck(method, serverCheck);
                        if (Has(method, "ClientAttribute")) InsertCheck(method, clientCheck);
                    }
                }
            }
            using var output = new MemoryStream();
            using var pdbOutput = new MemoryStream();
            assembly.Write(output, new WriterParameters { WriteSymbols = symbols, SymbolStream = pdbOutput, SymbolWriterProvider = new PortablePdbWriterProvider() });
            pdb = symbols ? pdbOutput.ToArray() : null;
            return output.ToArray();
        }

        static bool Has(MethodDefinition method, string attribute) =>
            method.CustomAttributes.Any(a => a.AttributeType.FullName == "FishNet.Object." + attribute);

        static bool IsNetworkBehaviour(TypeDefinition type)
        {
            for (TypeReference b = type.BaseType; b != null && b.Namespace != "System"; b = b.Resolve().BaseType)
                if (b.FullName == Behaviour) return true;
            return false;
        }

        static void MakeRpc(TypeDefinition type, MethodDefinition method, int n, MethodReference send)
        {
            var logic = new MethodDefinition($"RpcLogic___{method.Name}_{n}", MethodAttributes.Private | MethodAttributes.HideBySig, method.ReturnType);
            foreach (ParameterDefinition p in method.Parameters) logic.Parameters.Add(new ParameterDefinition(p.Name, ParameterAttributes.None, p.ParameterType));
            foreach (CustomAttribute a in method.CustomAttributes) logic.CustomAttributes.Add(a);
            type.Methods.Add(logic);

            // The old body (same instruction objects, so branches and handlers stay intact) moves to the logic method.
            MethodBody old = method.Body, body = logic.Body;
            body.InitLocals = old.InitLocals;
            foreach (VariableDefinition v in old.Variables) body.Variables.Add(v);
            foreach (Instruction i in old.Instructions)
            {
                if (i.Operand == old.ThisParameter) i.Operand = body.ThisParameter;
                else if (i.Operand is ParameterDefinition p) i.Operand = logic.Parameters[p.Index];
                body.Instructions.Add(i);
            }
            foreach (ExceptionHandler h in old.ExceptionHandlers) body.ExceptionHandlers.Add(h);
            foreach (SequencePoint s in method.DebugInformation.SequencePoints) logic.DebugInformation.SequencePoints.Add(s);
            logic.DebugInformation.Scope = method.DebugInformation.Scope;
            method.DebugInformation.SequencePoints.Clear();
            method.DebugInformation.Scope = null;

            // The new body: SendRpc___(this, key, new object[] { args... }), then return the default.
            method.Body = new MethodBody(method);
            ILProcessor il = method.Body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, type.FullName.Replace('/', '+') + "::" + logic.Name);
            il.Emit(OpCodes.Ldc_I4, method.Parameters.Count);
            il.Emit(OpCodes.Newarr, method.Module.TypeSystem.Object);
            foreach (ParameterDefinition p in method.Parameters)
            {
                TypeReference t = p.ParameterType;
                il.Emit(OpCodes.Dup);
                il.Emit(OpCodes.Ldc_I4, p.Index);
                il.Emit(OpCodes.Ldarg, p);
                if (t is ByReferenceType r) il.Emit(OpCodes.Ldobj, t = r.ElementType);
                if (t.IsValueType || t.IsGenericParameter) il.Emit(OpCodes.Box, t);
                il.Emit(OpCodes.Stelem_Ref);
            }
            il.Emit(OpCodes.Call, send);
            foreach (Instruction i in ReturnDefault(method)) il.Append(i);
        }

        // Inserts at the start: if (!check(this)) return default;
        static void InsertCheck(MethodDefinition method, MethodReference check)
        {
            ILProcessor il = method.Body.GetILProcessor();
            Instruction first = method.Body.Instructions[0];
            il.InsertBefore(first, il.Create(method.IsStatic ? OpCodes.Ldnull : OpCodes.Ldarg_0));
            il.InsertBefore(first, il.Create(OpCodes.Call, check));
            il.InsertBefore(first, il.Create(OpCodes.Brtrue, first));
            foreach (Instruction i in ReturnDefault(method)) il.InsertBefore(first, i);
        }

        static Instruction[] ReturnDefault(MethodDefinition method)
        {
            if (method.ReturnType.MetadataType == MetadataType.Void) return new[] { Instruction.Create(OpCodes.Ret) };
            var v = new VariableDefinition(method.ReturnType);
            method.Body.Variables.Add(v);
            method.Body.InitLocals = true;
            return new[] { Instruction.Create(OpCodes.Ldloc, v), Instruction.Create(OpCodes.Ret) };
        }
    }
}
