namespace Evnorio.Smcl
{
	using System;
	using System.Xml;
	using System.IO.Compression;
	using System.Security.Cryptography.X509Certificates;
	using System.Reflection;
	using System.Globalization;
	using Evnorio.Smcl.SOM;
	using Evnorio.Smcl.DOM;


	/// <summary>
	/// Conversions between the SMCL normative string formats and the native values.
	///</summary>
	public sealed class SmclNormFormats
	{
		public static readonly string Date = "yyyy-MM-dd";
		public static readonly string DateTime = "yyyy-MM-ddTHH:mm:ss";

		/// <summary>
		/// This string should be used in <see cref="decimal"/> number formatting. The grammar corresponds
		/// to the pattern production in SMCL Normative schema.
		/// </summary>
		public static readonly string NonExponentialDecimal = "##################0.0###################";

		/// <summary>
		/// Converts the <see cref="string"/> representation of <paramref name="value"/> into a native
		/// <see cref="bool"/> representation.
		/// <p>See <a href="http://www.w3.org/TR/xmlschema-2/#boolean">XSD Specification</a> for the formal representation</p>
		/// </summary>
		/// <remarks>
		/// Additionally, the method tolerates a null reference or an empty string for the parameter <paramref name="value"/>
		/// and in this case returns the value of the <paramref name="defaultValue"/>.
		/// </remarks>
		/// <exception cref="FormatException">The <paramref name="value"/> is not empty and does not comply 
		/// with the XSD boolean representation. </exception>
		/// <returns>Either of following:
		/// <list type="table">
		///		<listheader><term><paramref name="value"/> value</term><description><see langword="return"/></description></listheader>
		///		<item><term><see langword="true"/> or 1</term><description><see langword="true"/></description></item>
		///		<item><term><see langword="false"/> or 0</term><description><see langword="false"/></description></item>
		///		<item><term><see langword="null"/></term><description><paramref name="defaultValue"/></description></item>
		/// </list>
		/// </returns>
		public static bool ToBoolean(string value, bool defaultValue) 
		{
			return (value == null || value==string.Empty) ? defaultValue : XmlConvert.ToBoolean(value);
		}

		/// <summary>
		/// Converts a native value into its XSD string representation.
		/// </summary>
		/// <remarks>
		/// Dates and decimals are formatted with the normative formats; other values
		/// rely upon the <see cref="XmlConvert"/> <c>ToString</c> methods, taken by reflection,
		/// and fall back to <see cref="object.ToString"/>.
		/// </remarks>
		/// <returns>String representation of <paramref name="v"/>.</returns>
		public static string ClsToXsdType(object v, SmclNodeTypeFacets type) 
		{
			if (v is System.DateTime) 
			{
				System.DateTime dt = (System.DateTime)v;
				// A value with no time part is written as a date. For example, midnight on 2 March
				// becomes "2000-03-02".
				return XmlConvert.ToString(dt, dt.Date==dt ? Date : DateTime);
			}

			// The invariant culture keeps '.' as the decimal separator. The pattern never uses an
			// exponent and always shows at least one fractional digit, so 5 becomes "5.0".
			if(v is decimal) return ((decimal)v).ToString(NonExponentialDecimal, NumberFormatInfo.InvariantInfo);

			// Enums are written by name: Mono's binder would match an enum to the integer overload.
			if (v is Enum) return v.ToString();

			// XmlConvert.ToString overloads are matched on the exact runtime type. A null v throws
			// here.
			MethodInfo convertToString = typeof(XmlConvert).GetMethod("ToString", new Type[]{v.GetType()});
			if (convertToString!=null) return convertToString.Invoke(null, new object[]{v}).ToString();
		
			return v.ToString();
		}

		/// <summary>
		/// Shorthand for <see cref="ClsToXsdType(object,SmclNodeTypeFacets)"/> without facets.
		/// </summary>
		public static string ClsToXsdType(object v) 
		{
			return ClsToXsdType(v, null);
		}

		/// <summary>
		/// Converts the XSD string representation into a native value.
		/// </summary>
		/// <remarks>
		/// Calls <see cref="XmlConvert"/><c>.To...</c> method, which corresponds to <c>destType</c>
		/// <see cref="Type.Name"/>. If there is no such method, the string is returned as is.
		/// </remarks>
		/// <param name="v">string representation of the XSD datatype.</param>
		/// <param name="destType">Destination <see cref="System.Type"/> consumed by the 
		/// <see cref="XmlConvert"/><c>.To...(destType.Name)</c> method, native to the CLR</param>
		/// <returns><paramref name="v"/> converted to a native <paramref name="destType"/> representation
		/// and ready to be stored into the <see cref="SmclNode.Value"/> (a sort of object[] wrapper)</returns>
		/// <exception cref="FormatException"/> the converstion has failed.
		public static object XsdToClsType(string v, Type destType)
		{
			// A null input stays null and is not converted to a default value.
			if (v==null) return null;
			object resultContent = v;

			
			if(destType!=typeof(string)) 
			{
				// Types such as Int32 map to XmlConvert.ToInt32. A type with no matching method
				// falls through and returns the string unchanged.
				MethodInfo convertFromString = 
					typeof(XmlConvert).GetMethod
					(
						"To"+destType.Name, new Type[]{typeof(string)}
					);
			
				try 
				{
					if (convertFromString!=null) 
						resultContent = convertFromString.Invoke(null, new object[]{v});
				}
				catch (TargetInvocationException e) 
				{
					// The converter's own exception, such as FormatException, is rethrown instead
					// of the reflection wrapper.
					throw e.InnerException;
				}
			}
			else  resultContent = v; 

			return resultContent;
			
		}		
		
	}
}
