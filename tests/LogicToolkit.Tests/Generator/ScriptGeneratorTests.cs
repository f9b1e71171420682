/*
 * Checks that the script generator turns serialized script descriptions into one source file per
 * script, named after its ScriptName. Each test builds script objects, serializes them into a
 * single input with the helper, runs the generator, and then checks the emitted text by substring.
 * The first test covers a spread of script kinds: get, set, invoke, operator, constructor, event,
 * await and tween. The second covers a by-ref return and an event callback with an out parameter.
 * Both require the run to report no diagnostics.
 */
using System.Linq;
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;
using Xunit;
using static LogicToolkit.Tests.Generator.GeneratorTestHelper;

namespace LogicToolkit.Tests.Generator
{
    public class ScriptGeneratorTests
    {
        /// <summary>
        /// Eight scripts go in, two of them invoke scripts, so exactly eight files must come out.
        /// The file names decide which assertion reads which source.
        /// </summary>
        [Fact]
        public void GeneratesOneComponentPerScriptKind()
        {
            // These type identifiers feed parameters and returns. The assertions expect Int32 and
            // Single to be rendered as int and float, while Vec keeps its short name in menu text.
            TypeIdentifier int32 = Type("System", "Int32", true);
            TypeIdentifier single = Type("System", "Single", true);
            TypeIdentifier vec = Type("Game", "Vec", true);
            // Every script is packed into one serialized input. Each generated class's
            // ScriptGenerated attribute then names that input file's path together with a number,
            // which is 0 for Get_Player_Health.
            string file = Serialize(
                new GetPropertyScript
                {
                    ScriptName = "Get_Player_Health",
                    Member = new PropertyIdentifier { Name = "Health", DeclaringType = Player },
                    RecomputeModeSettings = RecomputeModeSettings.Fixed,
                    RecomputeMode = "Frame",
                },
                new SetPropertyScript
                {
                    ScriptName = "Set_Player_Speed",
                    Member = new FieldIdentifier { Name = "Speed", DeclaringType = Player },
                },
                new InvokeMethodScript
                {
                    ScriptName = "Invoke_Player_Add",
                    Member = new MethodIdentifier
                    {
                        Name = "Add",
                        DeclaringType = Player,
                        Parameters = new[] { Parameter("a", int32), Parameter("b", int32) },
                        Return = new ReturnIdentifier { ReturnType = int32 },
                    },
                },
                new InvokeMethodScript
                {
                    ScriptName = "Invoke_Vec_Addition",
                    Member = new MethodIdentifier
                    {
                        Name = "op_Addition",
                        IsStatic = true,
                        IsSpecialName = true,
                        DeclaringType = vec,
                        Parameters = new[] { Parameter("a", vec), Parameter("b", vec) },
                        Return = new ReturnIdentifier { ReturnType = vec },
                    },
                },
                new NewInstanceScript
                {
                    ScriptName = "New_Vec",
                    Member = new ConstructorIdentifier { DeclaringType = vec, Parameters = new[] { Parameter("x", single) } },
                },
                new EventScript
                {
                    ScriptName = "Event_Player_Damaged",
                    Member = new EventIdentifier { Name = "Damaged", DeclaringType = Player },
                },
                new AwaitScript
                {
                    ScriptName = "Await_Player_WaitAsync",
                    Member = new MethodIdentifier
                    {
                        Name = "WaitAsync",
                        DeclaringType = Player,
                        Parameters = new[] { Parameter("seconds", single) },
                    },
                },
                new TweenScript
                {
                    ScriptName = "Tween_Player_Speed",
                    Member = new FieldIdentifier { Name = "Speed", DeclaringType = Player },
                });

            GeneratorRunResult result = Run(file);

            // An empty diagnostics list and a null exception mean the generator handled every
            // script without reporting or throwing.
            Assert.Empty(result.Diagnostics);
            Assert.Null(result.Exception);
            var sources = Sources(result);
            // The names are sorted ordinally so that the comparison depends neither on culture nor
            // on the order in which the generator adds sources.
            Assert.Equal(
                new[] { "Await_Player_WaitAsync.g.cs", "Event_Player_Damaged.g.cs", "Get_Player_Health.g.cs", "Invoke_Player_Add.g.cs",
                        "Invoke_Vec_Addition.g.cs", "New_Vec.g.cs", "Set_Player_Speed.g.cs", "Tween_Player_Speed.g.cs" },
                sources.Keys.OrderBy(name => name, System.StringComparer.Ordinal));

            string get = sources["Get_Player_Health.g.cs"];
            Assert.Contains("namespace LogicToolkit.GeneratedScripts", get);
            Assert.Contains("[ScriptGenerated(\"Assets/Generated/Game.LogicToolkit_ScriptGenerator.additionalfile\", 0)]", get);
            // The menu path repeats the namespace segment as Game/Game. It then joins type and
            // member with a dot after the word Get.
            Assert.Contains("[MenuName(\"/Game/Game/Player/Get Player.Health\")]", get);
            Assert.Contains("[MemberIconAttribute(MemberIconKind.Property)]", get);
            // Fixed settings with the mode string "Frame" become FixedRecomputeMode. The invoke
            // script, which is given no settings, is expected to get
            // DefaultRecomputeMode(RecomputeMode.Node) instead.
            Assert.Contains("[FixedRecomputeMode(RecomputeMode.Frame)]", get);
            Assert.Contains("internal sealed class Get_Player_Health : ActionComponent", get);
            // The target input uses the global:: qualified name, so a user namespace or type
            // called Game cannot change what the name resolves to.
            Assert.Contains("private InputComponent<global::Game.Player> m_Target", get);
            Assert.Contains("_Health.SetValue(target.Health);", get);

            string set = sources["Set_Player_Speed.g.cs"];
            Assert.Contains("internal sealed class Set_Player_Speed : ActionComponent", set);
            // Speed is declared as a FieldIdentifier, so the icon kind is Field even though the
            // script is a SetPropertyScript.
            Assert.Contains("[MemberIconAttribute(MemberIconKind.Field)]", set);
            Assert.Contains("target.Speed = _Speed.Value;", set);

            string invoke = sources["Invoke_Player_Add.g.cs"];
            Assert.Contains("[MenuName(\"/Game/Game/Player/Player.Add(int a, int b)\")]", invoke);
            Assert.Contains("[DefaultRecomputeMode(RecomputeMode.Node)]", invoke);
            Assert.Contains("private OutputDataPort<int> m_Return", invoke);
            // Each parameter is read from its own member named with a leading underscore, in
            // declaration order, and the call's value is held in the local result_.
            Assert.Contains("var result_ = target.Add(this._a.Value, this._b.Value);", invoke);

            string op = sources["Invoke_Vec_Addition.g.cs"];
            // op_Addition, flagged static and special-name, is listed as "operator +" and
            // generated as a + expression rather than a method call.
            Assert.Contains("[MenuName(\"/Game/Game/Vec/Vec.operator +(Vec a, Vec b)\")]", op);
            Assert.Contains("var result_ = this._a.Value + this._b.Value;", op);

            string newInstance = sources["New_Vec.g.cs"];
            Assert.Contains("internal sealed class New_Vec : ActionComponent", newInstance);
            // A constructor script builds the instance with new on the fully qualified type,
            // passing its one parameter x.
            Assert.Contains("var instance_ = new global::Game.Vec(this._x.Value);", newInstance);

            string evt = sources["Event_Player_Damaged.g.cs"];
            Assert.Contains("internal sealed class Event_Player_Damaged : EventComponent", evt);
            Assert.Contains("[MemberIconAttribute(MemberIconKind.Event)]", evt);
            // The subscription and the matching unsubscription both go through the cached target,
            // so the same handler that is added can be removed.
            Assert.Contains("m_TargetCache.Damaged += OnCallback;", evt);
            Assert.Contains("m_TargetCache.Damaged -= OnCallback;", evt);

            string await = sources["Await_Player_WaitAsync.g.cs"];
            Assert.Contains("internal sealed class Await_Player_WaitAsync : TaskComponent", await);
            Assert.Contains("protected override TaskStatus OnExecute()", await);
            // WaitAsync has no Return set and is awaited inside OnExecute, which returns
            // TaskStatus on a TaskComponent.
            Assert.Contains("await target.WaitAsync(this._seconds.Value);", await);

            string tween = sources["Tween_Player_Speed.g.cs"];
            // The tween's generic arguments are the target type, the target input type and float,
            // which is expected for the field Speed.
            Assert.Contains("internal sealed class Tween_Player_Speed : TweenComponent<global::Game.Player, InputComponent<global::Game.Player>, float>", tween);
        }

        /// <summary>
        /// A method that returns by reference is called as a ref expression into its ref local, and a
        /// delegate event's out parameter is assigned before the callback reads it, so both compile.
        /// </summary>
        [Fact]
        public void ByRefReturnsAndOutParametersCompile()
        {
            // Alive takes no parameters, and its Boolean return is marked IsByRef, which leads the
            // generator to emit a ref local.
            string file = Serialize(
                new InvokeMethodScript
                {
                    ScriptName = "Invoke_Player_Alive",
                    Member = new MethodIdentifier
                    {
                        Name = "Alive",
                        DeclaringType = Player,
                        Parameters = new ParameterIdentifier[0],
                        Return = new ReturnIdentifier { ReturnType = Type("System", "Boolean", true), IsByRef = true },
                    },
                },
                new EventScript
                {
                    ScriptName = "Event_Player_Questioned",
                    Member = new EventIdentifier { Name = "Questioned", DeclaringType = Player },
                });

            GeneratorRunResult result = Run(file);

            Assert.Empty(result.Diagnostics);
            var sources = Sources(result);
            // Both ref keywords are needed: "ref var ... = ref" binds the local to the returned
            // reference rather than to a copy.
            Assert.Contains("ref var result_ = ref target.Alive();", sources["Invoke_Player_Alive.g.cs"]);
            string evt = sources["Event_Player_Questioned.g.cs"];
            Assert.Contains("answer = default;", evt);
            // Comparing text positions checks that the out parameter answer is assigned before
            // SetValue(in answer) reads it, which C# definite assignment requires for the source
            // to compile.
            Assert.True(evt.IndexOf("answer = default;") < evt.IndexOf("SetValue(in answer)"));
        }
    }
}
