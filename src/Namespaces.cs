namespace Scheduler.Core.Async { }
namespace Scheduler.Core.Entities { }
namespace Scheduler.Core.Enums { }
namespace Data.Transfer.Enities { }
namespace Kim.Entities { }
