using Avalonia.Controls;
using Modbus.Infrastructure.Presentation.ViewModels;
using Avalonia.Input;
using Interaction = Avalonia.Xaml.Interactivity.Interaction;
using Modbus.Domain.Models;
using Avalonia.Threading;
using System.Windows;
using Point = Avalonia.Point;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Avalonia.Platform.Storage;
using Modbus.Infrastructure.Presentation.Behaviors;
namespace Modbus.Infrastructure.Presentation.Views;

public partial class TcpSlaveDeviceView : UserControl
{

}
