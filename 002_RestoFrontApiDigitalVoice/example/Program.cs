// A short example host: it does the host program's part for the DigitalVoice plug-in on the stand-in host in
// stubs/, replays a script of order events and plug-ins menu presses, then disposes the plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DigitalVoice;
using Resto.Front.Api.StandIn;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project 002_RestoFrontApiDigitalVoice/example -- script.json");
    return 2;
}

var steps = JsonConvert.DeserializeObject<List<Step>>(File.ReadAllText(args[0]));
var host = new StandInHost(Path.Combine(AppContext.BaseDirectory, "DataStorage"));
var plugin = new DigitalVoicePlugin();
foreach (var step in steps)
{
    if (step.Delivery != null)
    {
        if (step.Kitchen != null)
        {
            host.Operations.Store(step.Kitchen);
        }
        host.Operations.Store(new Order { Id = step.Delivery.Id, Status = step.OrderStatus });
        host.Raise(step.Event, step.Delivery);
    }
    else if (step.Kitchen != null)
    {
        host.Operations.Store(new Order { Id = step.Kitchen.BaseOrderId, Status = step.OrderStatus });
        host.Raise(step.Event, step.Kitchen);
    }
    else if (step.Order != null)
    {
        host.Raise(step.Event, step.Order);
    }
    else if (step.Press != null)
    {
        host.PressButton(step.Press);
    }
    Thread.Sleep(step.Wait);
}
plugin.Dispose();
return 0;

/// <summary>
/// One step of the script: an order event (Kitchen, Delivery with its kitchen order where there is one, or
/// Order), a press of a plug-ins menu button, and a wait in milliseconds after it.
/// </summary>
class Step
{
    public EntityEventType Event { get; set; }

    public KitchenOrder Kitchen { get; set; }

    public DeliveryOrder Delivery { get; set; }

    public Order Order { get; set; }

    /// <summary>
    /// The status of the base order of a Kitchen or Delivery step.
    /// </summary>
    public OrderStatus OrderStatus { get; set; }

    public string Press { get; set; }

    public int Wait { get; set; }
}
