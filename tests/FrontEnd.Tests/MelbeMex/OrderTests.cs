using System;
using System.Collections.Generic;
using System.Linq;
using MelbeMex.OrderCentric;
using Xunit;

namespace FrontEnd.Tests.MelbeMex
{
    public class OrderTests
    {
        private static int Col(string name)
        {
            return Array.IndexOf(Order.Columns, name);
        }

        [Fact]
        public void OrderReadThenWrittenAsParameters()
        {
            List<string> row = Order.Columns.Select(c => "").ToList();
            row[Col("LastName")] = "O'Neil";
            row[Col("SchedProcStepID")] = "US01";
            row[Col("StatusID")] = "0";
            Order order = OrdersData.ToOrder(row);
            Assert.Equal("O'Neil", order.LastName);
            Assert.False(order.IsOrderChanged || order.IsExamCodeChanged || order.IsProcedureChanged);

            // An added exam code marks the order, its exam code and its procedure as changed.
            order.SchedProcStepID = "US01|US02";
            Assert.True(order.IsOrderChanged && order.IsExamCodeChanged && order.IsProcedureChanged);

            string[] cols = OrdersData.SqlColumns(Order.Columns);
            string[] vals = OrdersData.OrderValues(order, Order.Columns);
            Assert.Equal("'O''Neil'", vals[Col("LastName")]);
            Assert.Equal("'US01|US02'", vals[Col("SchedProcStepID")]);
            Assert.Equal("0", vals[Col("StatusID")]);
            Assert.Equal("NULL", vals[Col("WeightKg")]);
            Assert.Equal("[Priority]", cols[Col("Priority")]);
        }

        [Fact]
        public void StatusIdsAndTextsMapBothWays()
        {
            OrderStatusList statuses = new OrderStatusList(new List<List<string>>
            {
                new List<string> { "0", "Ordered" },
                new List<string> { " 4 ", "Images Ready " },
                new List<string> { "8", "Cancelled" }
            });
            Assert.Equal(new[] { "Ordered", "Images Ready", "Cancelled" }, statuses.StatusDesc);
            Assert.Equal("Images Ready", statuses.GetDesc("4"));
            Assert.Equal("", statuses.GetDesc("5"));
            Assert.Equal("8", statuses.StatusData.First(s => s.Desc == "Cancelled").ID);
        }

        [Fact]
        public void InstanceUIDNamesTheModality()
        {
            string uid = ReschdNewOrderViewModel.GenerateInstanceUID("US");
            Assert.Matches(@"^2\.25\.(0|[1-9][0-9]*)\.6$", uid);
            Assert.True(uid.Length <= 64);
            Assert.NotEqual(uid, ReschdNewOrderViewModel.GenerateInstanceUID("US"));
            Assert.EndsWith(".0", ReschdNewOrderViewModel.GenerateInstanceUID("ZZ"));
        }
    }
}
