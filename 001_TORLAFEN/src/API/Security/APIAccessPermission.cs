using System;
using System.ComponentModel;
using System.Security;
using System.Security.Permissions;

namespace TORLAFEN.API.Security
{
	[Serializable]
	[Browsable(false)]
	public sealed class APIAccessPermission : CodeAccessPermission, IUnrestrictedPermission
	{
		/// <summary>
		/// One serializer per instance, bound to this permission, so FromXml can write
		/// isUnrestricted back into it.
		/// </summary>
		private readonly SecurityElementSerializer serializer;
		/// <summary>
		/// Not readonly because FromXml replaces the state after construction.
		/// </summary>
		private bool isUnrestricted;

		/// <summary>
		/// Instantiates a new APIAccessPermission instance.
		/// </summary>
		public APIAccessPermission(PermissionState permState)
		{
			// Any PermissionState other than Unrestricted yields a restricted permission.
			this.isUnrestricted = permState == PermissionState.Unrestricted;
			this.serializer = new SecurityElementSerializer(this);
		}

		#region Encoding

		/// <summary>
		/// Serializes the <see cref="APIAccessPermission"/>.
		/// </summary>
		/// <remarks>
		/// To support serialization, the <see cref="CodeAccessPermission.ToXml"/> method is overridden in each CodeAccessPermission derived class to serialize class members as XML elements.
		/// If you want your code access permission to be serializable, inherit from <see cref="CodeAccessPermission"/> and implement the <see cref="IPermission"/> interface. Otherwise the common language runtime (CLR) will not be able to persist your code access permission. 
		/// If you apply the <see cref="SerializableAttribute"/> custom attribute alone to your classes, the CLR serializes all the fields within the class.
		/// You should only do this to support state-change-only serialization so the code will continue to function correctly.
		/// Code access permissions that maintain state should be marked with <see cref="SerializableAttribute"/> and have a new field added to track changes to the state data. 
		/// The implementation of your custom ISerializable interface should serialize your state object with respect to the new field.
		/// For more information, see the topic "Using the ISerializable Interface: The Change State Data Pattern" in the .NET Framework Developer's Guide.
		/// </remarks>
		public override SecurityElement ToXml()
		{
			return this.serializer.ToXml();
		}

		/// <summary>
		/// Deserializes the <see cref="APIAccessPermission"/>
		/// </summary>
		/// <remarks>
		/// The <see cref="CodeAccessPermission.FromXml"/> method is used to create a code access permission from its XML encoding.
		/// The method will change the state of the current permission to be equivalent to that provided by the <paramref name="elem"/> argument.
		/// If the <paramref name="elem"/> does not represent a valid XML encoding no exception will be generated but the permission's state will not be updated.
		/// </remarks>
		public override void FromXml(SecurityElement elem)
		{
			this.serializer.FromXml(elem);
		}

		#endregion

		/// <summary>
		/// Returns a copy of the current permission instance.
		/// </summary>
		/// <returns>A copy of the current permission.</returns>
		public override IPermission Copy()
		{
			// Only the unrestricted flag is carried over; it is the whole state of this
			// permission.
			return new APIAccessPermission(this.IsUnrestricted() ? PermissionState.Unrestricted : PermissionState.None);
		}


		/// <summary>
		/// Calculates the set intersection with an other permission instance.
		/// </summary>
		/// <param name="other">The permission to intersect with the current one.</param>
		/// <returns>A new permission instance representing the intersection of the two permissions.</returns>
		/// <seealso cref="IPermission.Intersect"/>
		public override IPermission Intersect(IPermission other)
		{
			// The result is always a copy of one operand, or null when neither is a subset of the
			// other. A null result stands for the empty permission.
			if (this.IsSubsetOf(other))
			{
				return this.Copy();
			}
			else if (other.IsSubsetOf(this))
			{
				// other is not checked for null before this call, so a null argument that fails
				// the first test throws here.
				return other.Copy();
			}
			return null;
		}


		/// <summary>
		/// Calculates the set union with an other permission instance.
		/// </summary>
		/// <param name="other">The permission to union with the current one.</param>
		/// <returns>A new permission instance representing the union of the two permissions.</returns>
		/// <seealso cref="IPermission.Union"/>
		public override IPermission Union(IPermission other)
		{
			// Mirrors Intersect: the larger operand is copied, and null comes back when neither
			// contains the other.
			if (this.IsSubsetOf(other))
			{
				return other.Copy();
			}
			else if (other.IsSubsetOf(this))
			{
				return this.Copy();
			}
			else
				return null;
		}

		/// <summary>
		/// Determines if the current instance is a sub set of the permission specified in the parameter.
		/// </summary>
		/// <param name="target">The permission to compare this permission's set to.</param>
		/// <returns>
		/// <c>true</c> if the current instance is a sub set of <paramref name="target"/>; otherwise, <c>false</c>.
		/// </returns>
		/// <seealso cref="IPermission.IsSubsetOf"/>
		public override bool IsSubsetOf(IPermission target)
		{
			// Only the target's state counts, not this instance's. The result is true exactly when
			// the target is an unrestricted APIAccessPermission, and false for null or any other
			// permission type.
			APIAccessPermission securityPermission = target as APIAccessPermission;
			if ((securityPermission == null) || (!securityPermission.IsUnrestricted()))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Determines if the current instance is an unrestricted code access permission.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if the current instance is an unrestricted code access permission; otherwise, <c>false</c>.
		/// </returns>
		/// <seealso cref="IUnrestrictedPermission.IsUnrestricted"/>
		public bool IsUnrestricted()
		{
			return this.isUnrestricted;
		}



		/// <summary>
		/// Writes and reads the standard IPermission XML form: the class name, a version and the
		/// unrestricted flag.
		/// </summary>
		class SecurityElementSerializer : ISecurityEncodable
		{

			private const string ELEMENT_NAME = "IPermission";
			private const string CLASS_ATTR = "class";
			private const string VERSION_ATTR = "version";
			private const string UNRESTRICTED_ATTR = "unrestricted";
			private const string VERSION = "1.0";
			private readonly APIAccessPermission permission;


			public SecurityElementSerializer(APIAccessPermission permission)
			{
				this.permission = permission;
			}


			/// <summary>
			/// Produces an XML encoding of the <see cref="APIAccessPermission"/>.
			/// </summary>
			/// <remarks>
			/// To support serialization, the <see cref="CodeAccessPermission.ToXml"/> method is overridden in each 
			/// <see cref="CodeAccessPermission"/> derived class to serialize class members as XML elements.
			/// If you want your code access permission to be serializable, inherit from CodeAccessPermission and 
			/// implement the <see cref="IPermission"/> interface. Otherwise the common language runtime (CLR) will 
			/// not be able to persist your code access permission.
			/// If you apply the SerializableAttribute custom attribute alone to your classes, the CLR serializes 
			/// all the fields within the class.
			/// You should only do this to support state-change-only serialization so the code will continue to function correctly.
			/// </remarks>
			public SecurityElement ToXml()
			{
				// The element is named IPermission so that it has the same shape as other code
				// access permission encodings.
				SecurityElement root = new SecurityElement(ELEMENT_NAME);

				// Set all neccessary information on the permission
				Type type = typeof(APIAccessPermission);
				// Double quotes in the assembly display name become single quotes so that the
				// class attribute value can carry them.
				string assemblyName = type.Assembly.ToString().Replace('\"', '\'');
				// The value is "Namespace.Type, AssemblyDisplayName", which is the form needed to
				// resolve the type again.
				root.AddAttribute(CLASS_ATTR, type.FullName + ", " + assemblyName);
				// The version is written but FromXml never reads it.
				root.AddAttribute(VERSION_ATTR, VERSION);

				// Set the permission specific members on the permission
				root.AddAttribute(UNRESTRICTED_ATTR, this.permission.IsUnrestricted().ToString());

				return root;
			}

			/// <summary>
			/// Reconstructs a permission with a specified state from an XML encoding.
			/// </summary>
			/// <remarks>
			/// The <see cref="IPermission.FromXml"/> method is used to create a code access permission from its XML encoding. 
			/// The method will change the state of the current permission to be equivalent to that provided by the 
			/// security element, which is an XML-encoded state.
			/// </remarks>
			public void FromXml(SecurityElement element)
			{
				// Only the unrestricted attribute is read; class and version are not checked.
				string unrestricted = element.Attribute(UNRESTRICTED_ATTR);
				bool result;
				// A missing, empty or unparsable value, or "False", all end up restricted. Only
				// text that bool.TryParse reads as true gives the unrestricted state.
				this.permission.isUnrestricted = bool.TryParse(unrestricted, out result) && result;
			}
		}


	}
}
