// Namespaces that files name in their using lines but that hold no types in this program.
namespace homegrown.cs { }
namespace homegrown.data.core { }
namespace homegrown.data.cache { }
namespace homegrown.data.http { }
namespace homegrown.property { }
namespace homegrown.component { }
namespace homegrown.threading { }
namespace homegrown.editor { }
namespace homegrown.exceptionframework { }
