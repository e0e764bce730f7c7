/*
 * Round-trips protocol messages through Protocol.Serializer and checks that values survive. One
 * test uses the length-prefixed frame of a login snapshot; the other uses a request holding nested
 * risk messages, a subtype list and an unset nullable field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORLAFEN.Data;
using TORLAFEN.Protocol;
using Xunit;

namespace TORLAFEN.Data.Tests
{
	// The wire protocol round trips through Protocol.Serializer over the ProtoSharp tags.
	public class SerializerTests
	{
		[Fact]
		public void ClientResponseRoundTripsTheLoginSnapshot()
		{
			var response = new ClientResponse
			{
				SessionID = 42,
				InitializationResponse = new APIData
				{
					LoginStatus = FailReason.LogoutLoggedUser,
					ExpirationPasswordDate = new DateTime(2027, 1, 2, 3, 4, 5),
					Currencies = new List<Currency> { new Currency { ID = 1, Name = "USD" }, new Currency { ID = 2, Name = "EUR" } },
					BaseContracts = new List<BaseContract> { new BaseContract { ID = 7, Symbol = "ES", IsTradable = false, PitStartTime = TimeSpan.FromHours(8) } },
				}
			};

			// SerializeLen puts a 4-byte length before the payload.
			byte[] frame = Serializer.SerializeLen(response);
			// The prefix equals the payload length, so skipping 4 bytes leaves exactly the
			// message.
			Assert.Equal(frame.Length - 4, BitConverter.ToInt32(frame, 0));
			var back = Serializer.Deserialize<ClientResponse>(frame.Skip(4).ToArray());

			Assert.Equal(42, back.SessionID);
			var data = back.InitializationResponse;
			Assert.Equal(FailReason.LogoutLoggedUser, data.LoginStatus);
			Assert.Equal(response.InitializationResponse.ExpirationPasswordDate, data.ExpirationPasswordDate);
			Assert.Equal(new[] { "USD", "EUR" }, data.Currencies.Select(c => c.Name));
			Assert.Equal(7, data.BaseContracts[0].ID);
			// A mandatory field keeps its false value instead of the initializer's true.
			Assert.False(data.BaseContracts[0].IsTradable);
			Assert.Equal(TimeSpan.FromHours(8), data.BaseContracts[0].PitStartTime);
			// A part that was never set comes back null.
			Assert.Null(back.Order);
		}

		[Fact]
		public void ClientRequestKeepsSubtypesAndNullableFields()
		{
			var request = new ClientRequest
			{
				UUID = "u-1",
				Risk = new RiskRequest
				{
					AdminRequest = new RiskMessage.AdminRequest { IsLock = true, Comment = "stop", RiskOwners = new List<RiskLimitOwner> { new RiskLimitOwner { AccountId = 5 } } },
					Response = new RiskResponse
					{
						Limits = new List<RiskLimit>
						{
							new RiskLimitValue { AccountId = 5, Value = 1.5 },
							new RiskLimitMarginLevel { ContractId = 9, Level = 2 },
						}
					}
				}
			};

			var back = Serializer.Deserialize<ClientRequest>(Serializer.Serialize(request));

			Assert.Equal("u-1", back.UUID);
			Assert.True(back.Risk.AdminRequest.IsLock);
			Assert.Equal("stop", back.Risk.AdminRequest.Comment);
			Assert.Equal(5, back.Risk.AdminRequest.RiskOwners[0].AccountId);
			// The unset nullable ContractId stays null instead of becoming 0.
			Assert.Null(back.Risk.AdminRequest.RiskOwners[0].ContractId);
			// The Limits list, declared as RiskLimit, keeps each item's concrete subtype.
			var value = Assert.IsType<RiskLimitValue>(back.Risk.Response.Limits[0]);
			Assert.Equal(1.5, value.Value);
			Assert.Equal(5, value.AccountId);
			var level = Assert.IsType<RiskLimitMarginLevel>(back.Risk.Response.Limits[1]);
			Assert.Equal(2, level.Level);
			Assert.Equal(9, level.ContractId);
		}
	}
}
