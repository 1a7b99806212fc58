/*
 * The module's start: given what the host provides, it creates the storage, the repositories (all
 * over one memory storage, so every controller finds the components of the others by id or link),
 * the target repository and parser, the services, the eight controllers, the eight message adapters
 * and the eight document factories, and hands the adapters and document factories to the host.
 */
using EditorModule.MessageSystem;
using LanguageServerGateway.Contract;
using Modbus.Application;
using Modbus.Application.Controllers;
using Modbus.Application.Controllers.Base;
using Modbus.Application.Services;
using Modbus.DAL.Repositories;
using Modbus.DAL.Serialization.Converters;
using Modbus.DAL.Storage;
using Modbus.Domain.Aggregates;
using Modbus.Infrastructure.DocumentFactory;
using Modbus.Infrastructure.Messaging;
using Modbus.Infrastructure.Presentation.Factories;
using Modbus.Infrastructure.Presentation.Presenters;
using Modbus.Infrastructure.Presentation.ViewModels;
using TargetParser;

namespace Modbus.Infrastructure;

/// <summary>
/// All wiring happens in the constructor. The three lists are get-only and assigned nowhere else,
/// so the host reads them after construction.
/// </summary>
internal sealed class ModuleStart
{
    /// <summary>
    /// Holds the same array, in the same order, that every adapter receives.
    /// </summary>
    public IReadOnlyList<IDomainController> Controllers { get; }
    public IReadOnlyList<MessageConsumer> Adapters { get; }
    /// <summary>
    /// Eight factories, listed in the same kind order as the controllers and adapters.
    /// </summary>
    public IReadOnlyList<IDocumentFactoryV2> DocumentFactories { get; }

    /// <summary>
    /// eventHandler reaches only the adapters. errorChannel reaches the adapters and every view
    /// model. languageServer reaches only the slave controller and the TCP and serial slave-device
    /// controllers.
    /// </summary>
    public ModuleStart(IEventHandler eventHandler, IErrorChannel errorChannel, ILanguageServerGateway languageServer)
    {
        // fileStorage and memoryStorage go into every repository. targets goes into every
        // repository, converter and controller and into the validation service, so all of them
        // share one target list.
        var fileStorage = new FileStorage();
        var memoryStorage = new MemoryStorage();
        var targets = new TargetRepository();
        var parser = new XmlTargetParser();
        // validation is built over targets and shared by all controllers and view models.
        // targetValidation takes no arguments and goes only to the controllers.
        var validation = new ValidationService(targets);
        var targetValidation = new TargetValidationService();
        // One session storage serves all adapters and the five view-model factories that also take
        // the column factory.
        var session = new SessionStorageService();

        // Each repository gets a converter of its own kind, built with targets and its
        // controller's type, while the two storages are shared.
        var slave = new ModbusSlaveController(new ModbusSlaveRepository(memoryStorage, fileStorage, targets,
            new ModbusSlaveJsonConverter(targets, typeof(ModbusSlaveController))), targets, parser, validation, targetValidation, languageServer);
        var tcpServer = new TcpServerController(new TcpServerRepository(memoryStorage, fileStorage, targets,
            new TcpServerJsonConverter(targets, typeof(TcpServerController))), targets, parser, validation, targetValidation);
        var uart = new UartController(new UartRepository(memoryStorage, fileStorage, targets,
            new UartJsonConverter(targets, typeof(UartController))), targets, parser, validation, targetValidation);
        var masterTcp = new ModbusMasterTcpController(new ModbusMasterTcpRepository(memoryStorage, fileStorage, targets,
            new ModbusMasterTcpJsonConverter(targets, typeof(ModbusMasterTcpController))), targets, parser, validation, targetValidation);
        var masterSerial = new ModbusMasterSerialController(new ModbusMasterSerialRepository(memoryStorage, fileStorage, targets,
            new ModbusMasterSerialJsonConverter(targets, typeof(ModbusMasterSerialController))), targets, parser, validation, targetValidation);
        var tcpDevice = new TcpSlaveDeviceController(new TcpSlaveDeviceRepository(memoryStorage, fileStorage, targets,
            new TcpSlaveDeviceJsonConverter(targets, typeof(TcpSlaveDeviceController))), targets, parser, validation, targetValidation, languageServer);
        var serialDevice = new SerialSlaveDeviceController(new SerialSlaveDeviceRepository(memoryStorage, fileStorage, targets,
            new SerialSlaveDeviceJsonConverter(targets, typeof(SerialSlaveDeviceController))), targets, parser, validation, targetValidation, languageServer);
        var uartDevice = new UartDeviceController(new UartDeviceRepository(memoryStorage, fileStorage, targets,
            new UartDeviceJsonConverter(targets, typeof(UartDeviceController))), targets, parser, validation, targetValidation);
        // Each adapter receives this whole array, not only its own controller, so the controllers
        // must exist before the adapters.
        IDomainController[] controllers = [slave, tcpServer, uart, masterTcp, masterSerial, tcpDevice, serialDevice, uartDevice];
        // Exposed as the same array instance that is handed to the adapters.
        Controllers = controllers;

        Adapters =
        [
            new ModbusSlaveMessageAdapter(errorChannel, eventHandler, controllers, session),
            new TcpServerMessageAdapter(errorChannel, eventHandler, controllers, session),
            new UartMessageAdapter(errorChannel, eventHandler, controllers, session),
            new ModbusMasterTcpMessageAdapter(errorChannel, eventHandler, controllers, session),
            new ModbusMasterSerialMessageAdapter(errorChannel, eventHandler, controllers, session),
            new TcpSlaveDeviceMessageAdapter(errorChannel, eventHandler, controllers, session),
            new SerialSlaveDeviceMessageAdapter(errorChannel, eventHandler, controllers, session),
            new UartDeviceMessageAdapter(errorChannel, eventHandler, controllers, session)
        ];

        // The view-model factories are created before the document factories so the presenter
        // lambdas can use them. A lambda runs only when CreateDocument finds an aggregate of its
        // type.
        var columns = new TreeDataGridColumnFactory();
        var slaveViewModels = new ModbusSlaveViewModelFactory(validation, slave, columns, targets, session, errorChannel);
        // The TCP server and UART view models take neither the column factory nor session storage.
        var tcpServerViewModels = new TcpServerViewModelFactory(tcpServer, validation, targets, errorChannel);
        // Slave-device factories and presenters also get the master controller of their transport:
        // masterTcp for TCP devices, masterSerial for serial ones.
        var tcpDeviceViewModels = new TcpSlaveDeviceViewModelFactory(validation, tcpDevice, masterTcp, columns, targets, session, errorChannel);
        var serialDeviceViewModels = new SerialSlaveDeviceViewModelFactory(validation, serialDevice, masterSerial, columns, targets, session, errorChannel);
        // Constructing the TCP master factory here subscribes it to masterTcp's
        // DeviceParameterChanged, so that sync runs from start-up rather than from the first
        // opened tab.
        DocumentFactories =
        [
            new ComponentDocumentFactory<ModbusSlave>(Constants.SlavePluginName, slave,
                (id, aggregate) => new ModbusSlavePresenter(id, slaveViewModels.Create(aggregate), slave)),
            new ComponentDocumentFactory<TcpServer>(Constants.TcpServerPluginName, tcpServer,
                (id, aggregate) => new TcpServerPresenter(id, tcpServerViewModels.Create(aggregate), tcpServer)),
            new ComponentDocumentFactory<Uart>(Constants.UartPluginName, uart, (id, aggregate) =>
            {
                // Uart has no view-model factory here, so the lambda does what
                // ViewModelFactoryBase.Create does: it builds the view model, then calls Load
                // before the presenter gets it.
                var viewModel = new UartViewModel(uart, validation, targets, errorChannel);
                viewModel.Load(aggregate);
                return new UartPresenter(id, viewModel, uart);
            }),
            new ModbusMasterTcpDocumentFactory(masterTcp,
                new ModbusMasterTcpViewModelFactory(validation, masterTcp, columns, targets, session, errorChannel)),
            new ModbusMasterSerialDocumentFactory(masterSerial,
                new ModbusMasterSerialViewModelFactory(validation, masterSerial, columns, targets, session, errorChannel)),
            new ComponentDocumentFactory<TcpSlaveDevice>(Constants.TcpSlaveDevicePluginName, tcpDevice,
                (id, aggregate) => new TcpSlaveDevicePresenter(id, tcpDeviceViewModels.Create(aggregate), tcpDevice, masterTcp)),
            new ComponentDocumentFactory<TcpSlaveDevice>(Constants.SerialSlaveDevicePluginName, serialDevice,
                (id, aggregate) => new SerialSlaveDevicePresenter(id, serialDeviceViewModels.Create(aggregate), serialDevice, masterSerial)),
            new ComponentDocumentFactory<UartDevice>(Constants.UartDevicePluginName, uartDevice, (id, aggregate) =>
            {
                // Like the serial slave-device view models, the UART device view model also takes
                // masterSerial.
                var viewModel = new UartDeviceViewModel(uartDevice, masterSerial, validation, targets, errorChannel);
                viewModel.Load(aggregate);
                return new UartDevicePresenter(id, viewModel, uartDevice);
            })
        ];
    }
}
