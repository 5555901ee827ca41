/*
 * Builds ResponseComponent objects from server parameter dictionaries. For an event code it finds
 * the response class named after the OperationCode value and compiles an expression-tree factory
 * for it. The factory creates the object and passes each writable property marked with
 * NetworkDataMemberAttribute to HopeProtocol.ConvertSingleString. The compiled delegate is cached
 * in _Dic, so later calls skip reflection.
 */
using Hope.Common.Code;
using System;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Protocol;
using System.Linq.Expressions;
using System.Reflection;
using System.Collections;
using MongoDB.Bson;

namespace Hope.Components.Responses
{
    public static class ResponseFactory
    {
        public static void Test1(object obj)
        {

        }

        public static void Test2()
        {
            Test1(ObjectId.Empty);
        }

        /// <summary>
        /// 用于缓存已经解析过的表达式结果
        /// 在第一次解析后结果会缓存到这个字典里面，从而可以重复利用
        /// </summary>
        public static Dictionary<byte, Func<string, Dictionary<byte, object>, ResponseComponent>> _Dic = new Dictionary<byte, Func<string, Dictionary<byte, object>, ResponseComponent>>();

        /// <summary>
        /// 尝试用一个服务端数据来填充响应组件，如果找到同名的响应组件，则填充它，并返回true，否则返回false
        /// </summary>
        /// <param name="eventCode"></param>
        /// <param name="parms"></param>
        /// <param name="component"></param>
        /// <returns></returns>
        public static bool TryGetResponse(byte eventCode, Dictionary<byte, object> parms, out ResponseComponent component)
        {
            component = null;
            Func<string, Dictionary<byte, object>, ResponseComponent> func;
            // Cached path: reflection and compilation happen once per event code.
            if (_Dic.TryGetValue(eventCode, out func))
            {
                component = func(eventCode.ToString(), parms);
                return true;
            }
            else
            {
                // Looks up Components.Responses.<name> in ResponseComponent's assembly, ignoring
                // case and returning null instead of throwing; a code with no OperationCode member
                // gives its digits as the name.
                string typeName = ((OperationCode)eventCode).ToString();
                Type type = Type.GetType($"Components.Responses.{typeName}, {typeof(ResponseComponent).Assembly.GetName().Name}", false, true);
                if (type == null)
                {
                    // Failures are not cached, so an unknown code repeats the reflection lookup on
                    // every call.
                    return false;
                }
                else
                {
                    ParameterExpression p = Expression.Parameter(type, "x");
                    ParameterExpression code = Expression.Parameter(typeof(string), "code");
                    ParameterExpression data = Expression.Parameter(typeof(Dictionary<byte, Object>), "data");
                    List<Expression> func4Expressions = new List<Expression>();
                    foreach (var propInfo in type.GetProperties())
                    {
                        if (propInfo.CanWrite)
                        {
                            var networkDataMember = propInfo.GetCustomAttribute<NetworkDataMemberAttribute>();
                            if (networkDataMember != null)
                            {
                                var dataCode = networkDataMember.Code.ToString();
                                // Takes the first public HopeProtocol method named
                                // ConvertSingleString and closes it over the property's type.
                                var method1 = typeof(HopeProtocol).GetMethods().FirstOrDefault(m => m.Name == "ConvertSingleString").MakeGenericMethod(propInfo.PropertyType);
                                // Each call receives the data dictionary, the attribute's code as
                                // a string, and the property expression as its third argument.
                                func4Expressions.Add(Expression.Call(method1, data, Expression.Constant(dataCode), Expression.Property(p, propInfo.Name)));
                            }
                        }
                    }
                    var t = Expression.Label(type);
                    var body = Expression.Block(func4Expressions);
                    var args = new ParameterExpression[]
                    {
                            p
                    };
                    // The block assigns a new instance to x, runs the conversions, and returns x
                    // through a label; Expression.New needs a public parameterless constructor.
                    var expressions = new Expression[] {
                            Expression.Assign(p, Expression.New(type)),
                            body,
                            Expression.Return(t, p),
                            Expression.Label(t, p)};
                    // TypeAs turns a found type that does not derive from ResponseComponent into a
                    // null result instead of an exception.
                    var expr = Expression.Lambda<Func<string, Dictionary<byte, Object>, ResponseComponent>>(Expression.TypeAs(Expression.Block(args, expressions), typeof(ResponseComponent)), code, data);
                    // Add is reached only after TryGetValue failed for this code.
                    _Dic.Add(eventCode, expr.Compile());
                    component = _Dic[eventCode].Invoke(eventCode.ToString(), parms);
                    return true;
                }
            }
        }
    }



    public abstract class ResponseComponent
    {
        protected OperationCode Code;
        public Dictionary<byte, object> Parameters;
        public ReturnCode ReturnCode;
        public string DebugMessage;
        public abstract void Invoke();
    }
}
