# Sample custom nodes: HelloText,HelloConcat
NODE_CLASS_MAPPINGS = {
    "HelloText": type("HelloText", (), {}),
    "HelloConcat": type("HelloConcat", (), {}),
}
